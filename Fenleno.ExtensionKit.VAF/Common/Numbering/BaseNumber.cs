using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.VAF.Common.Numbering
{
    /// <summary>
    /// Connects a vault property to a numbering type and moves numbers between object properties
    /// and INumbering instances.
    /// </summary>
    public class BaseNumber
    {
        private NumberingType _numberingType;

        public NumberingType NumberingType
        {
            get { return _numberingType; }
            protected set { _numberingType = value; }
        }

        private MFIdentifier _property;

        public MFIdentifier Property
        {
            get { return _property; }
            protected set { _property = value; }
        }

        /// <summary>
        /// Create property value for object (get clone from object if property exists).
        /// </summary>
        /// <param name="obj">Object instance</param>
        /// <param name="versionNumber">Number</param>
        /// <returns>Property value ready to be set or new object version</returns>
        public PropertyValue CreatePropertyValue(ObjVerEx obj, INumbering versionNumber)
        {
            if (obj == null)
                return null;

            try
            {
                // get property def
                var propDef = obj.Vault?.PropertyDefOperations
                    ?.GetPropertyDef((int)this.Property);

                if (propDef == null)
                    throw new System.Exception("Unrecognized property definition.");

                // get current version property or create empty one
                PropertyValue newPropertyValue = GetVersionPropertyValue(obj)?.Clone()
                    ?? CreateEmptyPropertyValue(propDef.DataType);

                // version numbering value is not empty? set value
                if (versionNumber != null && versionNumber.Value != null)
                {
                    // The value is written using the property's existing data type, so the
                    // INumbering value must convert to it.
                    if (newPropertyValue != null)
                        newPropertyValue.TypedValue
                            ?.SetValue(newPropertyValue.TypedValue.DataType, versionNumber.Value);
                }
                // set value to empty
                else
                {
                    if (newPropertyValue != null && newPropertyValue.TypedValue != null)
                        newPropertyValue.TypedValue
                            ?.SetValueToNULL(newPropertyValue.TypedValue.DataType);
                }

                // return new property version
                return newPropertyValue;
            }
            catch (System.Exception ex)
            {
                // The property id is included in the message, and any failure, including the
                // unknown definition above, is wrapped here.
                throw new System.Exception($"Error creating version property {this.Property}.", ex);
            }
        }


        /// <summary>
        /// Get numbering instance from object version
        /// </summary>
        /// <param name="obj">Object version</param>
        /// <returns>Instance of SimpleNumbering, TwoPartNumbering, SemanticNumbering or CustomNumbering</returns>
        public INumbering GetNumberFromObject(ObjVerEx obj, string numberFormat, int min, int max)
        {
            if (obj == null)
                return null;

            // get value from property
            PropertyValue propValue;
            // A missing property gives null, the same result as an empty value below, so callers
            // cannot tell the two apart.
            if (!obj.TryGetProperty(this.Property, out propValue))
                return null;

            // check numbering type to return proper instance
            switch (this.NumberingType)
            {
                case NumberingType.Simple:
                    int? simpleValue = null;
                    // Simple numbering reads the typed value as an integer; the other types read
                    // unlocalized text so the result does not depend on the user's locale.
                    if (propValue?.TypedValue != null)
                        simpleValue = ConvertToNetType.ToInt(propValue.TypedValue);
                    if (simpleValue.HasValue)
                        return new SimpleNumbering(simpleValue.Value);
                    return null;
                case NumberingType.TwoPart:
                    var tpValue = propValue?.GetValueAsUnlocalizedText();
                    if (!string.IsNullOrWhiteSpace(tpValue))
                        return new TwoPartNumbering(tpValue, numberFormat);
                    return null;
                case NumberingType.Semantic:
                    var semValue = propValue?.GetValueAsUnlocalizedText();
                    if (!string.IsNullOrWhiteSpace(semValue))
                        return new SemanticNumbering(semValue, numberFormat);
                    return null;
                // Only Custom numbering uses the min and max limits.
                case NumberingType.Custom:
                    var customValue = propValue?.GetValueAsUnlocalizedText();
                    if (!string.IsNullOrWhiteSpace(customValue))
                        return new CustomNumbering(customValue, numberFormat, min, max);
                    return null;
                default:
                    throw new System.ArgumentOutOfRangeException("NumberingType", "Invalid numbering type.");
            }
        }

        #region HELPERS
        /// <summary>
        /// Create empty property value
        /// </summary>
        /// <param name="dataType">Data type</param>
        /// <returns>New property value with NULL set</returns>
        private PropertyValue CreateEmptyPropertyValue(MFDataType dataType)
        {
            // The property def is set here; the value is set to NULL using the given data type.
            PropertyValue newPropertyValue = new PropertyValue() { PropertyDef = (int)this.Property };
            newPropertyValue.TypedValue?.SetValueToNULL(dataType);
            return newPropertyValue;
        }

        /// <summary>
        /// Get property from version (if exists)
        /// </summary>
        /// <param name="obj">Document or object</param>
        /// <returns>Property value or NULL</returns>
        private PropertyValue GetVersionPropertyValue(ObjVerEx obj)
        {
            if (obj == null)
                return null;

            return obj.GetProperty((int)this.Property);
        }
        #endregion HELPERS
    }
}
