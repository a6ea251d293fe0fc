using MFilesAPI;

using System;
using System.Collections.Generic;
using System.Linq;

using MFiles.VAF.Configuration;
using MFiles.VAF.Common;

using Fenleno.VAF.Helpers.Config;

namespace Fenleno.VAF.Helpers.Extensions
{
    /// <summary>
    /// Provides functions for working with propertyvalues objects.
    /// </summary>
    public static class PropertyValueCreation
    {
        // create property #

        /// <summary>
        /// Creates an empty property value for the current id field
        /// using the current <see cref="Vault"/>.
        /// </summary>
        /// <param name="propDefID">The current property id field.</param>
        /// <param name="vault">The current property <see cref="Vault"/>.</param>
        /// <returns>The created <see cref="PropertyValue"/>.</returns>
        public static PropertyValue CreateEmptyPropertyValue(this int propDefID, Vault vault)
        {
            // A null vault or null operations object leads to the exception below rather than a
            // NullReferenceException.
            PropertyDef propertyDef = vault?.PropertyDefOperations?.GetPropertyDef(propDefID) ?? null;

            if (propertyDef == null)
                throw new Exception("Unrecognized property definition.");

            return propertyDef.CreateEmptyPropertyValue();
        }

        /// <summary>
        /// Creates an empty property value for the property definition.
        /// </summary>
        /// <param name="propertyDef">The <see cref="PropertyDef"/> to create.</param>
        /// <returns>The created <see cref="PropertyValue"/>.</returns>
        public static PropertyValue CreateEmptyPropertyValue(this PropertyDef propertyDef)
        {
            if (propertyDef == null)
                throw new Exception("Unrecognized property definition.");

            // Only the definition's ID is stored on the value.
            PropertyValue propertyValue = new PropertyValue {PropertyDef = propertyDef.ID};
            TypedValue typedValue = new TypedValue();

            // The NULL value carries the definition's data type, so it matches the property it is
            // set on.
            typedValue.SetValueToNULL(propertyDef.DataType);

            propertyValue.TypedValue = typedValue;

            return propertyValue;
        }

        /// <summary>
        /// Creates a <see cref="PropertyValue"/> with the value provided. If the value
        /// is null the property is marked as NULL.
        /// </summary>
        /// <param name="propertyDef">
        /// The <see cref="PropertyDef"/> for the <see cref="PropertyValue"/>.
        /// </param>
        /// <param name="value">
        /// The <see cref="TypedValue"/> to use for the property value,
        /// or set to null to mark it as NULL.
        /// </param>
        /// <returns>A wrapper for the used information.</returns>
        public static PropertyValue CreatePropertyValue(this PropertyDef propertyDef, TypedValue value)
        {
            if (propertyDef == null)
                throw new Exception("Unrecognized property definition.");

            PropertyValue propertyValue = new PropertyValue {PropertyDef = propertyDef.ID};
            // A null value marks the existing TypedValue as NULL. A given value is stored as is,
            // and its type is not compared with the definition.
            if (value == null)
                propertyValue.TypedValue?.SetValueToNULL(propertyDef.DataType);
            else
                propertyValue.TypedValue = value;

            return propertyValue;
        }

        // create property
        
        /// <summary>
        /// Creates <see cref="PropertyValue"/> based on a <see cref="PropertyDef"/>,
        /// with the specified value. Calculates the <see cref="MFDataType"/> based
        /// on the <see cref="PropertyDef"/>.
        /// </summary>
        /// <param name="prop">The <see cref="PropertyDef"/> the <see cref="PropertyValue"/> should have.</param>
        /// <param name="value">The value the <see cref="PropertyValue"/> should have.</param>
        /// <returns>The <see cref="PropertyValue"/>.</returns>
        public static PropertyValue CreateProperty(this PropertyDef prop, TypedValue value)
        {
            if (prop == null)
                throw new Exception("Unrecognized property definition.");

            // The int overload stores value directly, so the definition's data type is not applied
            // here.
            return CreateProperty(prop.ID, value);
        }

        /// <summary>
        /// Creates <see cref="PropertyValue"/> based on a <see cref="PropertyDef"/>, with the specified value. Calculates the <see cref="MFDataType"/> based on the
        /// <see cref="PropertyDef"/> deduced from the <paramref name="prop"/>.
        /// </summary>
        /// <param name="prop">Property Definition</param>
        /// <param name="value">Value</param>
        /// <returns>A wrapper for the property and the <paramref name="value"/> provided.</returns>
        public static PropertyValue CreateProperty(this PropertyDef prop, object value)
        {
            if (prop == null)
                throw new Exception("Unrecognized property definition.");

            // The new value's TypedValue is filled in place with value converted to the
            // definition's data type.
            PropertyValue propertyValue = new PropertyValue {PropertyDef = prop.ID};
            TypedValue typedValue = propertyValue.TypedValue;

            if (typedValue != null)
                typedValue.SetValue(prop.DataType, value);

            return propertyValue;
        }

        /// <summary>
        /// Creates <see cref="PropertyValue"/> based on a <see cref="PropertyDef"/>, with the specified value. Calculates the <see cref="MFDataType"/> based on the
        /// <see cref="PropertyDef"/> deduced from the <paramref name="prop"/>.
        /// </summary>
        /// <param name="prop">Property Definition ID</param>
        /// <param name="value">Value</param>
        /// <param name="vault">The value the <see cref="Vault"/> from
        /// where the <see cref="PropertyDef"/> is retrieved.</param>
        /// <returns>A wrapper for the property and the <paramref name="value"/> provided.</returns>
        public static PropertyValue CreateProperty(this int prop, object value, Vault vault)
        {
            // The definition is looked up only for its data type. The stored ID is the one passed
            // in.
            PropertyDef propertyDef = vault?.PropertyDefOperations?.GetPropertyDef(prop) ?? null;

            if (propertyDef == null)
                throw new Exception("Unrecognized property definition.");

            PropertyValue propertyValue = new PropertyValue {PropertyDef = prop};
            TypedValue typedValue = propertyValue.TypedValue;

            if (typedValue != null)
                typedValue.SetValue(propertyDef.DataType, value);

            return propertyValue;
        }

        /// <summary>
        /// Creates <see cref="PropertyValue"/> based on a <see cref="PropertyDef"/>, with the specified value. Calculates the <see cref="MFDataType"/> based on the
        /// <see cref="PropertyDef"/> deduced from the <paramref name="prop"/>.
        /// </summary>
        /// <param name="prop">Property Definition ID</param>
        /// <param name="value">Value</param>
        /// <returns>A wrapper for the property and the <paramref name="value"/> provided.</returns>
        public static PropertyValue CreateProperty(this int prop, TypedValue value)
        {
            // No definition is looked up, and value is stored without any check.
            return new PropertyValue {PropertyDef = prop, TypedValue = value};
        }

        /// <summary>
        /// Creates <see cref="PropertyValue"/> based on a specified <see cref="MFDataType"/>,
        /// with the specified value. Calculates the <paramref name="dataType"/> based on the
        /// <see cref="PropertyDef"/> deduced from the <paramref name="prop"/>.
        /// </summary>
        /// <param name="prop">Property Definition ID</param>
        /// <param name="dataType">The type of value.</param>
        /// <param name="value">The value.</param>
        /// <returns>A wrapper for the property and the <paramref name="value"/> provided.</returns>
        public static PropertyValue CreateProperty(this int prop, MFDataType dataType, object value)
        {
            // The caller's dataType is used as given and is not compared with the vault's
            // definition.
            PropertyValue propertyValue = new PropertyValue {PropertyDef = prop};
            TypedValue typedValue = propertyValue.TypedValue;

            typedValue?.SetValue(dataType, value);

            return propertyValue;
        }

        // create property values

        /// <summary>
        /// Creates <see cref="PropertyValues"/> from <see cref="PropertySetter"/> objects.
        /// Uses the <see cref="ObjVerEx"/> as the source for populating dynamic values.
        /// </summary>
        /// <param name="source">The <see cref="ObjVerEx"/> with properties to set.</param>
        /// <param name="props">The collection of <see cref="PropertySetter"/> config rules.</param>
        /// <param name="vault">The vault to use.</param>
        /// <returns>The <see cref="PropertyValue"/> collection.</returns>
        public static IEnumerable<PropertyValue> CreatePropertyValues(
            this ObjVerEx source,
            IEnumerable<PropertySetter> props,
            Vault vault)
        {
            // Rules that yield null are skipped, so the result can be shorter than props. A null
            // props gives an empty list.
            List<PropertyValue> props2 = new List<PropertyValue>();

            foreach (PropertySetter prop in props ?? new List<PropertySetter>())
            {
                // Failures are not caught per rule, so one bad rule aborts the whole collection.
                PropertyValue propInfo = source.CreatePropertyValue(prop, vault);

                if (propInfo != null)
                    props2.Add(propInfo);
            }

            return props2;
        }

        /// <summary>
        /// Creates a <see cref="PropertyValue"/> from a <see cref="PropertySetter"/>.
        /// Uses the <see cref="ObjVerEx"/> as the source for populating dynamic values.
        /// </summary>
        /// <param name="source">The <see cref="ObjVerEx"/> with properties to set.</param>
        /// <param name="propSetter">The <see cref="PropertySetter"/> config rule.</param>
        /// <param name="vault">The vault to use.</param>
        /// <returns>The <see cref="PropertyValue"/>.</returns>
        public static PropertyValue CreatePropertyValue(
            this ObjVerEx source,
            PropertySetter propSetter,
            Vault vault)
        {
            try
            {
                // This is thrown inside the try, so it reaches callers as the inner exception of
                // the wrapper below.
                if (propSetter?.Property == null)
                    throw new Exception("Unrecognized property definition.");

                // A null Value gives a null mode, which falls to default and is skipped by
                // CreatePropertyValues.
                switch (propSetter.Value?.Mode)
                {
                    case TypedValueSettingMode.AlwaysToNull:
                        // This looks the definition up in the vault and throws if it is unknown.
                        return propSetter.Property.ID.CreateEmptyPropertyValue(vault);
                    case TypedValueSettingMode.StaticValue:
                        return propSetter.Value.CreateStaticPropertyValue(propSetter.Property.ID, vault);
                    case TypedValueSettingMode.DynamicValue:
                        // Dynamic values are taken from source, so no vault is passed.
                        return propSetter.Value.CreateDynamicPropertyValue(source, propSetter.Property.ID);
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                // Every failure surfaces with this same message. The cause is in InnerException.
                throw new Exception("Error setting property value.", ex);
            }
        }
    }
}
