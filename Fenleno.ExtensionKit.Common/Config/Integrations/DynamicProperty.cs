/*
 * Reads one configured vault property from an object version and returns it in a form chosen by
 * Attribute. GetValue first fetches the property definition to learn its data type, then branches:
 * single-select and multi-select lookups yield an ID, the external display ID or the display name;
 * text properties yield their text; any other type, or a definition that could not be fetched,
 * yields the raw typed value. A missing object or property gives null.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Config.Integrations
{
    [DataContract]
    public class DynamicProperty
    {
        /// <summary>
        /// Defines the source of property value
        /// </summary>
        public enum PropertyAttribute
        {
            /// <summary>
            /// ID has the underlying value 0, so an Attribute that is never set reads lookup IDs.
            /// </summary>
            ID,
            Name,
            ExternalID
        }

        [DataMember(Order = 1, Name = "DynamicPropertyValue")]
        [JsonConfEditorAttribute(Label = "Property", HelpText = "Text or lookup based property to use. When multi select lookup property is selected, only the first lookup value is used.")]
        [MFPropertyDef(Datatypes = new MFDataType[] { MFDataType.MFDatatypeText, MFDataType.MFDatatypeMultiLineText, MFDataType.MFDatatypeInteger, MFDataType.MFDatatypeInteger64, MFDataType.MFDatatypeFloating, MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup, MFDataType.MFDatatypeDate })]
        public MFIdentifier Property { get; set; } = null;

        /// <summary>
        /// Defines the source of property value
        /// </summary>
        [DataMember(Order = 2, Name = "Attribute")]
        [JsonConfEditorAttribute(Label = "Attribute", HelpText = "Not used when text based property is selected. When lookup based property is selected, controls whether to use ID or name of referenced property value.")]
        public PropertyAttribute Attribute { get; set; }

        /// <summary>
        /// Get the value defined by the config from the provided object version
        /// </summary>
        public object GetValue(ObjVerEx obj)
        {
            // The null-conditional chain leaves propDef null when the object or vault is missing,
            // which skips every type-specific branch below.
            var propDef = obj?.Vault?.PropertyDefOperations?.GetPropertyDef(this.Property);
            if (propDef != null && propDef.DataType == MFDataType.MFDatatypeLookup)
            {
                switch (this.Attribute)
                {
                    case PropertyAttribute.ID:
                        // An empty lookup gives a null int? rather than a boxed zero.
                        return obj.GetProperty(this.Property)?.TypedValue is TypedValue tv && !tv.IsNULL() ? tv.GetLookupID() : (int?)null;
                    case PropertyAttribute.ExternalID:
                        // DisplayID is the external ID of the referenced item, not its internal
                        // ID.
                        return obj.GetProperty(this.Property)?.TypedValue?.GetValueAsLookup()?.DisplayID;
                    case PropertyAttribute.Name:
                        // Blank or whitespace text is turned into null, so an empty lookup and an
                        // unset one look the same to callers.
                        var text = obj?.GetPropertyText(this.Property);
                        return string.IsNullOrWhiteSpace(text) ? null : text;
                    // Reached only for an enum value outside the three named members, such as an
                    // integer cast to the enum.
                    default:
                        throw new Exception("Invalid property selected in config. Only text, numeric and lookup based properties are allowed.");
                }
            }
            if (propDef != null && propDef.DataType == MFDataType.MFDatatypeMultiSelectLookup)
            {
                switch (this.Attribute)
                {
                    case PropertyAttribute.ID:
                        // Only the first lookup in stored order is used; the rest are ignored.
                        return obj.GetProperty(this.Property)?.TypedValue?.GetLookupIds()?.FirstOrDefault();
                    case PropertyAttribute.ExternalID:
                        // Cast is needed because Lookups is a non-generic collection.
                        return obj.GetProperty(this.Property)?.TypedValue?.GetValueAsLookups()?.Cast<MFilesAPI.Lookup>().FirstOrDefault()?.DisplayID;
                    case PropertyAttribute.Name:
                        return obj.GetProperty(this.Property)?.TypedValue?.GetValueAsLookups()?.Cast<MFilesAPI.Lookup>().FirstOrDefault()?.DisplayValue;
                    default:
                        throw new Exception("Invalid property selected in config. Only text, numeric and lookup based properties are allowed.");
                }
            }
            if (propDef != null && (propDef.DataType == MFDataType.MFDatatypeText || propDef.DataType == MFDataType.MFDatatypeMultiLineText))
            {
                return obj?.GetPropertyText(this.Property);
            }
            // Numeric, date and unknown-definition cases fall through to here.
            if (obj == null)
            {
                return null;
            }
            var prop = obj.GetProperty(this.Property);
            if (prop == null)
            {
                return null;
            }
            // Returns the stored value as is, for example a DateTime for a date property or a
            // number for integer and floating types.
            return prop.TypedValue?.Value;
        }
    }


}
