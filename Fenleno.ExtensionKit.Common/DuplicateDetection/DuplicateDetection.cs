/*
 * Looks for an existing, non-deleted object of a given type whose key properties equal the
 * supplied values, as a duplicate check. Both GetOriginal overloads index the supplied property
 * values by property definition, then add one search condition per key property, using an empty
 * value for any key that was not supplied. IsDuplicate wraps the builder overload and reports
 * whether a match was found.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration.Data;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.Common.DuplicateDetection
{
    public static class DuplicateDetection
    {
        public static bool IsDuplicate(
            this MFPropertyValuesBuilder builder,
            int objType,
            IEnumerable<int> propertyIdentifiers,
            out ObjVerEx original)
        {
            // original is null when the builder is null, no key properties are given, or the
            // search returns null.
            original = GetOriginal(builder, objType, propertyIdentifiers);
            return original != null;
        }
        
        public static ObjVerEx  GetOriginal(
            this MFPropertyValuesBuilder builder,
            int objType,
            IEnumerable<int> propertyIdentifiers)
        {
            if (builder is null)
                return null;

            var properties = propertyIdentifiers?.ToList();
            if (properties == null || !properties.Any())
                return null;
            
            var propertyValues = builder.Values?.Cast<PropertyValue>().ToList();

            // When a property definition appears more than once, the later value overwrites the
            // earlier one.
            var propertyValuesDict = new Dictionary<int, PropertyValue>();

            if (propertyValues != null && propertyValues.Any())
            {
                foreach (var pv in propertyValues)
                {
                    if(pv is null)
                        continue;
                    propertyValuesDict[pv.PropertyDef] = pv;
                }
            }

            var searchBuilder = new MFSearchBuilder(builder.Vault);
            searchBuilder.Deleted(false);
            searchBuilder.ObjType(objType);
            
            foreach (int propDef in properties)
            {
                PropertyValue propVal = null;
                
                if (propertyValuesDict.ContainsKey(propDef))
                {
                    propVal = propertyValuesDict[propDef];
                }

                // A key with no supplied value is searched as empty, so an object with that
                // property empty can match. If no empty value can be made, the key is dropped;
                // with every key dropped, only the type and deleted conditions remain.
                propVal ??= PropertyValueCreation.CreateEmptyPropertyValue(propDef, builder.Vault);

                if (propVal == null)
                    continue;
                
                searchBuilder.Property(propVal.PropertyDef, propVal.TypedValue);
            }
            
            // Relevancy ranking is switched off and a single object is requested.
            return searchBuilder.FindOneEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking);
        }
        
        /// <summary>
        /// Runs the same search as the builder overload, for callers that hold a PropertyValues
        /// collection and a vault; a null collection or an empty key list returns null without
        /// searching.
        /// </summary>
        public static ObjVerEx GetOriginal(
            this PropertyValues propertyValues,
            Vault vault,
            int objType,
            IEnumerable<int> propertyIdentifiers)
        {
            if (propertyValues is null)
                return null;

            var properties = propertyIdentifiers?.ToList();
            if (properties == null || !properties.Any())
                return null;
            
            var propertyValuesDict = new Dictionary<int, PropertyValue>();

            foreach (PropertyValue pv in propertyValues)
            {
                if(pv is null)
                    continue;
                propertyValuesDict[pv.PropertyDef] = pv;
            }

            var searchBuilder = new MFSearchBuilder(vault);
            searchBuilder.Deleted(false);
            searchBuilder.ObjType(objType);
            
            foreach (int propDef in properties)
            {
                PropertyValue propVal = null;
                
                if (propertyValuesDict.ContainsKey(propDef))
                {
                    propVal = propertyValuesDict[propDef];
                }

                propVal ??= PropertyValueCreation.CreateEmptyPropertyValue(propDef, vault);

                if (propVal == null)
                    continue;
                
                searchBuilder.Property(propVal.PropertyDef, propVal.TypedValue);
            }
            
            return searchBuilder.FindOneEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking);
        }
    }
}
