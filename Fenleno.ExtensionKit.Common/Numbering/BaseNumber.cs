/*
 * Builds and reads a numbering value stored in one vault property of an object.
 * CreatePropertyValue starts from a copy of the object's current value, or from an empty one typed
 * by the property definition, and then writes the numbering's Value into it or clears it.
 * GetNumberFromObject reads the same property and turns it into a numbering object of the kind
 * chosen by NumberingType. Both methods depend on NumberingType and Property, which only this
 * class and its derived classes can assign.
 */
using System;
using System.Linq;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Structures;
using Fenleno.VAF.Helpers;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Common.Numbering
{
    public class BaseNumber
    {
        #region Fields
        private NumberingType numberingType;
        private MFIdentifier property;
        #endregion

        #region Properties
        /// <summary>
        /// Numbering Type
        /// </summary>
        public NumberingType NumberingType
        {
            get
            {
                return numberingType;
            }

            protected set
            {
                numberingType = value;
            }
        }

        /// <summary>
        /// Property Identifier
        /// </summary>
        public MFIdentifier Property
        {
            get
            {
                return property;
            }

            protected set
            {
                property = value;
            }
        }
        #endregion

        /// <summary>
        /// Handler to create a new version property
        /// </summary>
        public PropertyValue CreatePropertyValue(
            ObjVerEx obj, INumbering versionNumber)
        {
            // A null object gives a null result instead of an exception.
            if (obj == null)
                return null;

            try
            {
                // A null Vault or PropertyDefOperations also gives null here, so it reaches the
                // exception below.
                PropertyDef documentPropertyDefinition =
                    obj.Vault?.PropertyDefOperations?.GetPropertyDef((int)Property);
                if (documentPropertyDefinition == null)
                    throw new Exception($"Unrecognized property definition: {Property}.");
                
                // Changes are made to a clone, not to the instance returned for the object.
                PropertyValue propertyValue = GetVersionPropertyValue(obj)?.Clone();
                // A null result from GetVersionPropertyValue falls back to an empty value typed by
                // the property definition.
                if (propertyValue == null)
                    propertyValue = CreateEmptyPropertyValue(documentPropertyDefinition.DataType);

                // The value is written with the data type the TypedValue already has. A null
                // numbering, or one with a null Value, clears the property instead of leaving the
                // old value in place.
                if ((versionNumber != null) && (versionNumber.Value != null)
                    && (propertyValue != null) && (propertyValue.TypedValue != null))
                    propertyValue.TypedValue.SetValue(propertyValue.TypedValue.DataType, versionNumber.Value);
                else if ((propertyValue != null) && (propertyValue.TypedValue != null))
                    propertyValue.TypedValue.SetValueToNULL(propertyValue.TypedValue.DataType);
                    
                

                return propertyValue;
            }
            catch (Exception e)
            {
                // Every failure in the block is wrapped here with Property in the message,
                // including the unrecognized definition thrown above.
                throw new Exception($"Error creating version property {Property}.", e);
            }
        }

        /// <summary>
        /// Handler to get version number from version structure
        /// </summary>
        public INumbering GetNumberFromObject(ObjVerEx obj,
            string numberFormat, int min, int max)
        {
            if (obj == null)
                return null;

            // If the object lacks the property, the method returns null before NumberingType is
            // checked.
            if (obj.TryGetProperty(Property, out PropertyValue versionPropertyValue))
            {
                // Simple reads the value as an integer, and the other types read unlocalized text.
                // For example, with Simple and a stored 3 the result is SimpleNumbering(3,
                // numberFormat).
                switch (this.NumberingType)
                {
                    case NumberingType.Simple:
                        int? versionPropertyValueSimple = null;
                        if (versionPropertyValue?.TypedValue != null)
                            versionPropertyValueSimple = Fenleno.VAF.Helpers.Extensions.TypedValue.ConvertToNetType.ToInt(versionPropertyValue.TypedValue);
                        if (versionPropertyValueSimple.HasValue)
                            return new SimpleNumbering(versionPropertyValueSimple.Value, numberFormat);
                        // Each break, reached when there is no integer or the text is blank, leads
                        // to the null return below.
                        break;
                    case NumberingType.TwoPart:
                        string versionPropertyValueTwoPart = versionPropertyValue?.GetValueAsUnlocalizedText();
                        if (!string.IsNullOrWhiteSpace(versionPropertyValueTwoPart))
                            return new TwoPartNumbering(versionPropertyValueTwoPart, numberFormat);
                        break;
                    case NumberingType.Semantic:
                        string versionPropertyValueSemantic = versionPropertyValue?.GetValueAsUnlocalizedText();
                        if (!string.IsNullOrWhiteSpace(versionPropertyValueSemantic))
                            return new SemanticNumbering(versionPropertyValueSemantic, numberFormat);
                        break;
                    // Only CustomNumbering receives min and max, and the other types ignore them.
                    case NumberingType.Custom:
                        string versionPropertyValueCustom = versionPropertyValue?.GetValueAsUnlocalizedText();
                        if (!string.IsNullOrWhiteSpace(versionPropertyValueCustom))
                            return new CustomNumbering(versionPropertyValueCustom, numberFormat, min, max);
                        break;
                    default:
                        // An unknown NumberingType throws only when the property exists on the
                        // object.
                        throw new ArgumentOutOfRangeException("NumberingType", "Invalid numbering type.");
                }
            }

            return null;
        }

        #region Utilities
        private PropertyValue CreateEmptyPropertyValue(MFDataType dataType)
        {
            // PropertyDef is set to Property, so the new value targets the same property that
            // GetNumberFromObject reads.
            var propertyValue = new PropertyValueClass { PropertyDef = (int)Property };
            propertyValue.TypedValue?.SetValueToNULL(dataType);
            return propertyValue;
        }

        private PropertyValue GetVersionPropertyValue(ObjVerEx obj)
        {
            return obj?.GetProperty(Property);
        }
        #endregion
    }
}
