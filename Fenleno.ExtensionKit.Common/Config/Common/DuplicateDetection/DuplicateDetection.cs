/*
 * Looks for an existing, non-deleted object of a given type whose key properties match values
 * being prepared, taken either from a property-values builder or from a PropertyValues collection.
 * Both GetOriginal overloads first index the supplied values by property definition, then add one
 * search condition per key property. A key property with no supplied value is searched for as an
 * empty value. IsDuplicate wraps the builder overload and reports whether a match came back.
 */
using Fenleno.VAF.Helpers.Extensions.MFilesObject;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;
using MFiles.VAF.Common;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.Common.Config.Common.DuplicateDetection
{
    public static class DuplicateDetection
    {
        /// <summary>
        /// Returns true and sets original when a match exists; otherwise original is null and the
        /// result is false.
        /// </summary>
        public static bool IsDuplicate(this MFPropertyValuesBuilder builder, int objType, IEnumerable<int> propertyIdentifiers, out ObjVerEx original)
        {
            original = GetOriginal(builder, objType, propertyIdentifiers);
            return original != null;
        }

        public static ObjVerEx GetOriginal(this MFPropertyValuesBuilder builder, int objType, IEnumerable<int> propertyIdentifiers)
        {
            if (builder == null)
                return null;
            if (propertyIdentifiers == null)
                return null;
            var propertyIds = propertyIdentifiers.ToList();
            // ToList never yields null, so only an empty key list stops here, meaning an empty key
            // list never reports a duplicate.
            if (propertyIds == null || !propertyIds.Any())
                return null;
            var builderValues = builder.Values?.Cast<PropertyValue>()?.ToList();
            var values = new Dictionary<int, PropertyValue>();
            if (builderValues != null && builderValues.Any())
            {
                foreach (var propertyValue in builderValues)
                {
                    // When two values share a property definition, the later one overwrites the
                    // earlier, so only the last is searched.
                    if (propertyValue != null)
                        values[propertyValue.PropertyDef] = propertyValue;
                }
            }
            var search = new MFSearchBuilder(builder.Vault);
            search.Deleted(false);
            search.ObjType(objType);

            foreach (var p in propertyIds)
            {
                PropertyValue pv = null;
                if (values.ContainsKey(p))
                    pv = values[p];
                // A key property missing from the values is searched as empty, so a new object
                // without it matches existing objects where that property is empty; if no empty
                // value can be made, the property is left out of the search.
                pv = pv ?? PropertyValueCreation.CreateEmptyPropertyValue(p, builder.Vault);
                if (pv != null)
                    search.Property(pv.PropertyDef, pv.TypedValue);
            }
            // A null result is what IsDuplicate reads as no duplicate.
            return search.FindOneEx();
        }

        /// <summary>
        /// Same steps as the builder overload, but the vault is passed in because a PropertyValues
        /// collection is not tied to one.
        /// </summary>
        public static ObjVerEx GetOriginal(this PropertyValues propertyValues, Vault vault, int objType, IEnumerable<int> propertyIdentifiers)
        {
            if (propertyValues == null)
                return null;
            if (propertyIdentifiers == null)
                return null;
            var propertyIds = propertyIdentifiers.ToList();
            if (propertyIds == null || !propertyIds.Any())
                return null;
            var values = new Dictionary<int, PropertyValue>();
            if (propertyValues != null)
            {
                foreach (PropertyValue propertyValue in propertyValues)
                {
                    if (propertyValue != null)
                        values[propertyValue.PropertyDef] = propertyValue;
                }
            }
            var search = new MFSearchBuilder(vault);
            search.Deleted(false);
            search.ObjType(objType);

            foreach (var p in propertyIds)
            {
                PropertyValue pv = null;
                if (values.ContainsKey(p))
                    pv = values[p];
                pv = pv ?? PropertyValueCreation.CreateEmptyPropertyValue(p, vault);
                if (pv != null)
                    search.Property(pv.PropertyDef, pv.TypedValue);
            }
            return search.FindOneEx();
        }
    }
}
