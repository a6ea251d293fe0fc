using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.DuplicateDetection
{
    /**
     * <summary>
     * Implements behaviors related to handling duplicate data.
     * </summary>
     **/
    public static class DuplicateDetection
    {
        /// <summary>
        /// Checks whether values of the defined properties match an existing object in Vault.
        /// </summary>
        /// <param name="builder">MFPropertyValuesBuilders to contain the values to check.</param>
        /// <param name="objType">The object type to target when checking.</param>
        /// <param name="propertyIdentifiers">Property identifiers to check.</param>
        /// <param name="original">An optional ObjVerEx to contain the result, if duplicate.</param>
        /// <returns>True if a non-deleted object matching properties and their values is found.</returns>
        public static bool IsDuplicate(this MFPropertyValuesBuilder builder, int objType, IEnumerable<int> propertyIdentifiers, out ObjVerEx original)
        {
            // Null here means no non-deleted object of this type matched every key property, so
            // the method returns false.
            original = builder.GetOriginal(objType, propertyIdentifiers);

            return original != null;
        }

	/// <summary>
        /// Checks whether values of the defined properties match an existing object in Vault.
        /// </summary>
        /// <param name="builder">MFPropertyValuesBuilders to contain the values to check.</param>
        /// <param name="objType">The object type to target when checking.</param>
        /// <param name="propertyIdentifiers">Property identifiers to check.</param>
        /// <returns>The matching non-deleted object, or null if none is found.</returns>
        public static ObjVerEx GetOriginal(this MFPropertyValuesBuilder builder, int objType, IEnumerable<int> propertyIdentifiers)
        {
            if (builder == null)
                return null;

            var ids = propertyIdentifiers?.ToList();
            // With no key properties there is nothing to match on, so nothing is reported as a
            // duplicate rather than every object matching.
            if (ids == null || !ids.Any())
                return null;

            var values = builder.Values?.Cast<PropertyValue>().ToList();

            var valuesByPropertyDef = new Dictionary<int, PropertyValue>();

            if (values != null)
            {
                if (values.Any())
                {
                    foreach (var value in values)
                    {
                        if (value != null)
                        {
                            // Keyed by property definition, so a later value for the same property
                            // replaces an earlier one; only the last value per property is
                            // searched.
                            valuesByPropertyDef[value.PropertyDef] = value;
                        }
                    }
                }
            }

            var search = new MFSearchBuilder(builder.Vault);

            // Deleted objects are excluded, so a record whose only match was deleted is not
            // treated as a duplicate.
            search
                .Deleted(false)
                .ObjType(objType);

            foreach (var id in ids)
            {
                PropertyValue pv = null;

                if (valuesByPropertyDef.ContainsKey(id))
                {
                    pv = valuesByPropertyDef[id];
                }

                // A key property the record does not carry is searched as an empty value, so it
                // only matches objects where that property is also empty.
                pv = pv ?? PropertyValueCreation.CreateEmptyPropertyValue(id, builder.Vault);

                if (pv != null)
                {
                    // Every key property is added as a separate condition; an object must match
                    // all of them to count as the original.
                    search.Property(pv.PropertyDef, pv.TypedValue);
                }
            }

            // When several objects match, only one is returned.
            return search.FindOneEx();
        }
    }
}
