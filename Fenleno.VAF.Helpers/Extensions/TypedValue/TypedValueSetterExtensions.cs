/*
 * Turns VAF TypedValueSetter configuration into M-Files typed values and property values. Static
 * setters convert their stored typed value through the vault and can have their whitespace
 * normalized. Dynamic setters hand their DynamicValue to TypedValueCreate, with or without a
 * source object to read from. The property-value methods find the definition through a vault to
 * get its data type and value list. They then wrap the typed value with
 * PropertyValueCreation.CreatePropertyValue. A null setter becomes a NULL value of the
 * definition's data type.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.Domain.ValueSetter;
using MFiles.VAF.Core;
using MFilesAPI;
using Fenleno.VAF.Helpers.Exceptions;
using System;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.VAF.Helpers.Extensions.TypedValue
{
    public static class TypedValueSetterExtensions
    {
        #region Static
        /// <summary>
        /// A null setter or stored value makes typedVal null. NormalizeWhitespacesInTextValue
        /// returns at once on null, so null is returned.
        /// </summary>
        public static MFilesAPI.TypedValue CreateStaticTypedValue(this MFiles.VAF.Configuration.TypedValueSetter value, MFilesAPI.Vault vault, bool normalizeWhitespaces = true)
        {
            var typedVal = value?.TypedValue?.ToApiObject(vault);

            if (normalizeWhitespaces)
            {
                typedVal.NormalizeWhitespacesInTextValue();
            }

            return typedVal;
        }
        #endregion Static

        /// <summary>
        /// With a null setter or a null source object, the result is a NULL value of dataType
        /// instead of a resolved value.
        /// </summary>
        public static MFilesAPI.TypedValue CreateDynamicTypedValue(this MFiles.VAF.Configuration.TypedValueSetter value, MFiles.VAF.Common.ObjVerEx sourceObject, MFDataType dataType, int valueList, bool normalizeWhitespaces = true)
        {
            MFilesAPI.TypedValue typedVal = new MFilesAPI.TypedValue();

            if (value == null || sourceObject == null)
            {
                typedVal.SetValueToNULL(dataType);
            }
            else
            {
                typedVal = TypedValueCreate.CreateDynamicTypedValue(sourceObject, value.DynamicValue, dataType, valueList, normalizeWhitespaces);
            }

            return typedVal;
        }

        /// <summary>
        /// This overload has no source object, so only the setter's DynamicValue, data type and
        /// value list go to TypedValueCreate.
        /// </summary>
        public static MFilesAPI.TypedValue CreateDynamicTypedValue(this MFiles.VAF.Configuration.TypedValueSetter value, MFDataType dataType, int valueList, bool normalizeWhitespaces = true)
        {
            MFilesAPI.TypedValue typedVal = new MFilesAPI.TypedValue();

            if (value == null)
            {
                typedVal.SetValueToNULL(dataType);
            }
            else
            {
                typedVal = TypedValueCreate.CreateDynamicTypedValue(value.DynamicValue, dataType, valueList, normalizeWhitespaces);
            }

            return typedVal;
        }

        public static MFilesAPI.PropertyValue CreateDynamicPropertyValue(this MFiles.VAF.Configuration.TypedValueSetter value, MFiles.VAF.Common.ObjVerEx sourceObject, int propDefID, bool normalizeWhitespaces = true)
        {
            // The definition is found through the source object's vault. A null source object
            // therefore raises the exception before any value is built.
            var propDef = sourceObject?.Vault?.PropertyDefOperations?.GetPropertyDef(propDefID);
            if (propDef == null)
                throw new Exception("Unrecognized property definition.");

            MFilesAPI.TypedValue typedVal = new MFilesAPI.TypedValue();

            if (value == null)
            {
                typedVal.SetValueToNULL(propDef.DataType);
            }
            else
            {
                // The definition's value list goes along with its data type, which lookup-based
                // types need.
                typedVal = TypedValueCreate.CreateDynamicTypedValue(sourceObject, value.DynamicValue, propDef.DataType, propDef.ValueList, normalizeWhitespaces);
            }

            // PropertyValueCreation.CreatePropertyValue sets a NULL of the definition's type if
            // the typed value comes back null.
            return Extensions.PropertyValue.PropertyValueCreation.CreatePropertyValue(propDef, typedVal);
        }

        /// <summary>
        /// This works like the source-object overload, but the definition comes from the given
        /// vault and the dynamic value is built without an object to read from.
        /// </summary>
        public static MFilesAPI.PropertyValue CreateDynamicPropertyValue(this MFiles.VAF.Configuration.TypedValueSetter value, MFilesAPI.Vault vault, int propDefID, bool normalizeWhitespaces = true)
        {
            var propDef = (vault as MFilesAPI.Vault)?.PropertyDefOperations?.GetPropertyDef(propDefID);
            if (propDef == null)
                throw new Exception("Unrecognized property definition.");

            MFilesAPI.TypedValue typedVal = new MFilesAPI.TypedValue();

            if (value == null)
            {
                typedVal.SetValueToNULL(propDef.DataType);
            }
            else
            {
                typedVal = TypedValueCreate.CreateDynamicTypedValue(value.DynamicValue, propDef.DataType, propDef.ValueList, normalizeWhitespaces);
            }

            return Extensions.PropertyValue.PropertyValueCreation.CreatePropertyValue(propDef, typedVal);
        }

        public static MFilesAPI.PropertyValue CreateStaticPropertyValue(this MFiles.VAF.Configuration.TypedValueSetter value, int propDefID, MFilesAPI.Vault vault, bool normalizeWhitespaces = true)
        {
            // The typed value is converted before the definition is looked up, so a conversion
            // error shows up ahead of an unknown property ID.
            var typedVal = CreateStaticTypedValue(value, vault, normalizeWhitespaces);
            var propDef = (vault as MFilesAPI.Vault)?.PropertyDefOperations?.GetPropertyDef(propDefID);
            if (propDef == null)
                throw new Exception("Unrecognized property definition.");

            return Extensions.PropertyValue.PropertyValueCreation.CreatePropertyValue(propDef, typedVal);
        }
    }
}
