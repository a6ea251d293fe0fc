/*
 * Reads one value from a lookup or multi-select lookup property of an object, returning the
 * referenced item's ID, display ID or name as configured. Property and Attribute come from
 * configuration. GetValue then resolves the property definition through the object's vault and
 * branches on its data type and the chosen attribute. For multi-select lookups only the first item
 * is used, and any other data type raises an exception.
 */
using MFiles.VAF.Configuration;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Helpers;

namespace Fenleno.ExtensionKit.VAF.Config.Integrations
{
    /// <summary>
    /// Functions for resolving context properties.
    /// </summary>
    [DataContract]
    public class DynamicProperty
    {
        /// <summary>
        /// Selects which part of the referenced item GetValue returns. ID is the first member and
        /// so the value a new instance starts with.
        /// </summary>
        public enum PropertyAttribute
        {
            ID,
            Name,
            ExternalID
        }

        private MFIdentifier _property;
        private PropertyAttribute _attribute;

        /// <summary>
        /// Specify property name from which to read properties
        /// </summary>
        [MFPropertyDef(Datatypes = new[] { MFilesAPI.MFDataType.MFDatatypeLookup, MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup })]
        [DataMember(Order = 1, Name = "DynamicPropertyValue")]
        [JsonConfEditor(Label = "Property", HelpText = "Lookup based property. When multi select lookup property is selected, only the first lookup value is used.")]
        public MFIdentifier Property
        {
            get
            {
                return _property;
            }

            set
            {
                _property = value;
            }
        }

        [DataMember(Order = 2, Name = "Attribute")]
        [JsonConfEditor(Label = "Attribute", HelpText = "Use ID or name of referenced property value.")]
        public PropertyAttribute Attribute
        {
            get
            {
                return _attribute;
            }

            set
            {
                _attribute = value;
            }
        }

        /// <summary>
        /// Executes the function assuming the argument is lookup value.
        /// </summary>
        /// <returns>Processed lookup value.</returns>
        public object GetValue(MFiles.VAF.Common.ObjVerEx obj)
        {
            // Find the property type.
            var pd = obj?.Vault?.PropertyDefOperations?.GetPropertyDef(Property);
            // A null object, a null vault or an unresolved property definition leaves pd null,
            // which falls through to the final else and throws.
            if (pd is object && pd.DataType == MFilesAPI.MFDataType.MFDatatypeLookup)
            {
                switch (Attribute)
                {
                    case PropertyAttribute.ID:
                        // Yields the lookup ID as a boxed int, or null when the property is absent
                        // or empty. The (int?) cast gives both ternary branches one type.
                        return obj.GetProperty(Property)?.TypedValue is MFilesAPI.TypedValue tv && !tv.IsNULL() ? tv.GetLookupID() : (int?)null;

                    case PropertyAttribute.ExternalID:
                        // ExternalID returns the lookup's DisplayID rather than its internal ID.
                        var lookup = obj.GetProperty(Property)?.TypedValue?.GetValueAsLookup();
                        return lookup?.DisplayID;

                    case PropertyAttribute.Name:
                        // Single lookups use the property's display text, whereas the multi-select
                        // branch reads DisplayValue from the first lookup.
                        return obj?.GetPropertyText(Property);

                    default:
                        throw new Exception("Invalid property selected in config. Selected property should be lookup based.");
                }
            }
            else if (pd is object && pd.DataType == MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup)
            {
                switch (Attribute)
                {
                    case PropertyAttribute.ID:
                        var tv = obj.GetProperty(Property)?.TypedValue;
                        // If the helper returns an empty sequence, FirstOrDefault yields the
                        // element type's default value.
                        return tv == null ? null : Fenleno.ExtensionKit.VAF.Common.MFilesHelpers.GetLookupIds(tv)?.FirstOrDefault();

                    case PropertyAttribute.ExternalID:
                        var lookups = obj.GetProperty(Property)?.TypedValue?.GetValueAsLookups();
                        // Cast is needed because the Lookups collection is not a generic
                        // enumerable. An empty collection gives null here and so a null result.
                        var firstLookup = lookups?.Cast<MFilesAPI.Lookup>().FirstOrDefault();
                        return firstLookup?.DisplayID;

                    case PropertyAttribute.Name:
                        var nameLookups = obj.GetProperty(Property)?.TypedValue?.GetValueAsLookups();
                        var nameLookup = nameLookups?.Cast<MFilesAPI.Lookup>().FirstOrDefault();
                        return nameLookup?.DisplayValue;

                    default:
                        throw new Exception("Invalid property selected in config. Selected property should be lookup based.");
                }
            }
            else
            {
                // Reached when the property definition is missing and for every data type other
                // than the two lookup kinds.
                throw new Exception("Invalid property selected in config. Selected property should be lookup based.");
            }
        }
    }
}
