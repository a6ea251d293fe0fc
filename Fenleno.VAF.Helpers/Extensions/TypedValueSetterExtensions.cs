using System;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace Fenleno.VAF.Helpers.Extensions
{
    /// <summary>
    /// Builds typed and property values from configured TypedValueSetter settings, either from a
    /// fixed value or from a placeholder template evaluated on an object.
    /// </summary>
    public static class TypedValueSetterExtensions
    {
        /// <summary>
        /// Create <see cref="TypedValue"/> from <see cref="TypedValueSetter"/> based on it's <see cref="TypedValueSetter.TypedValue"/> value.
        /// </summary>
        /// <param name="value">Source settings <see cref="TypedValueSetter"/> object.</param>
        /// <param name="vault">M-Files connection.</param>
        /// <returns>Filled <see cref="TypedValue"/> instance based on input settings.</returns>
        public static TypedValue CreateStaticTypedValue(this TypedValueSetter value, Vault vault)
        {
            return value?.TypedValue?.ToApiObject(vault);
        }

        /// <summary>
        /// Create <see cref="TypedValue"/> based on <paramref name="value"/> and it's PlaceholderTemplate <see cref="TypedValueSetter.DynamicValue"/>.
        /// </summary>
        /// <param name="value">Source settings <see cref="TypedValueSetter"/> object.</param>
        /// <param name="sourceObject">Source <see cref="ObjVerEx"/> object.</param>
        /// <param name="dataType">New value datatype.</param>
        /// <param name="valueList">New value value list.</param>
        /// <returns>Filled <see cref="TypedValue"/> instance based on input parameters.</returns>
        public static TypedValue CreateDynamicTypedValue(this TypedValueSetter value, ObjVerEx sourceObject, MFDataType dataType, int valueList)
        {
            TypedValue res = new TypedValue();
            // A missing setter or source object gives an empty value of the requested type instead
            // of throwing.
            if (value == null || sourceObject == null)
            {
                res.SetValueToNULL(dataType);
            }
            else
            {
                res = sourceObject.CreateDynamicTypedValue(value.DynamicValue, dataType, valueList);
            }

            return res;
        }

        /// <summary>
        /// Create <see cref="PropertyValue"/> based on <paramref name="value"/> and it's PlaceholderTemplate <see cref="TypedValueSetter.DynamicValue"/>.
        /// </summary>
        /// <param name="value">Source settings <see cref="TypedValueSetter"/> object.</param>
        /// <param name="sourceObject">Source <see cref="ObjVerEx"/> object.</param>
        /// <param name="propDefID">New property definition ID.</param>
        public static PropertyValue CreateDynamicPropertyValue(this TypedValueSetter value, ObjVerEx sourceObject, int propDefID)
        {
            // The property definition supplies the data type and value list for the value, so an
            // unknown ID throws before any template is evaluated.
            PropertyDef propDef = sourceObject?.Vault?.PropertyDefOperations?.GetPropertyDef(propDefID);
            if (propDef == null)
            {
                throw new Exception("Unrecognized property definition.");
            }

            TypedValue typedValue = new TypedValue();
            // A missing setter gives an empty value of the property's data type, so the property
            // is still set, to NULL.
            if (value == null)
            {
                typedValue.SetValueToNULL(propDef.DataType);
            }
            else
            {
                typedValue = sourceObject.CreateDynamicTypedValue(value.DynamicValue, propDef.DataType, propDef.ValueList);
            }

            return PropertyValueCreation.CreatePropertyValue(propDef, typedValue);
        }

        /// <summary>
        /// Create <see cref="PropertyValue"/> based on <paramref name="value"/> and it's <see cref="TypedValueSetter.TypedValue"/>.
        /// </summary>
        /// <param name="value">Source settings <see cref="TypedValueSetter"/> object.</param>
        /// <param name="propDefID">New property definition ID.</param>
        /// <param name="vault">M-Files connection.</param>
        public static PropertyValue CreateStaticPropertyValue(this TypedValueSetter value, int propDefID, Vault vault)
        {
            // The static value is built before the property definition is checked, so a vault call
            // can happen even when the ID is unknown.
            var tv = CreateStaticTypedValue(value, vault);

            PropertyDef propDef = vault?.PropertyDefOperations?.GetPropertyDef(propDefID);
            if (propDef == null)
            {
                throw new Exception("Unrecognized property definition.");
            }

            return PropertyValueCreation.CreatePropertyValue(propDef, tv);
        }
    }
}
