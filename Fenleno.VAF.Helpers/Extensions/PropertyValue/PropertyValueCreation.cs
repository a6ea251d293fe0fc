/*
 * Builds M-Files PropertyValue objects for a property definition, given either a definition ID
 * plus a vault or a PropertyDef. The value can be an empty typed value, a ready TypedValue, or a
 * raw object that SetValue converts by a data type. The PropertySetter entry points check that a
 * property is configured and then branch on the configured mode. Empty mode goes through
 * CreateEmptyPropertyValue. Static and dynamic modes call TypedValueSetterExtensions, which calls
 * back into CreatePropertyValue(PropertyDef, TypedValue) to wrap the finished typed value. The
 * ID-based overloads need a vault to find the definition's data type.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Helpers.Config;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.VAF.Helpers.Extensions.PropertyValue
{
    public static class PropertyValueCreation
    {
        /// <summary>
        /// A null vault makes the ?. chain yield null, which ends in the same exception as a
        /// definition that cannot be found.
        /// </summary>
        public static MFilesAPI.PropertyValue CreateEmptyPropertyValue(this int propDefID, MFilesAPI.Vault vault)
        {
            var propDef = (vault as MFilesAPI.Vault)?.PropertyDefOperations?.GetPropertyDef(propDefID);
            
            if (propDef == null)
                throw new Exception("Unrecognized property definition.");

            return CreateEmptyPropertyValue(propDef);
        }

        public static MFilesAPI.PropertyValue CreateEmptyPropertyValue(this MFilesAPI.PropertyDef propertyDef)
        {
            if (propertyDef == null)
                throw new Exception("Unrecognized property definition.");

            MFilesAPI.PropertyValue property = new MFilesAPI.PropertyValue();
            property.PropertyDef = propertyDef.ID;
            MFilesAPI.TypedValue tValue = new MFilesAPI.TypedValue();
            // The NULL value is given the definition's data type, so the empty property value
            // still carries the type the property expects.
            tValue.SetValueToNULL(propertyDef.DataType);
            property.TypedValue = tValue;
            return property;
        }

        /// <summary>
        /// A null value is not stored. Instead, the new property value's own typed value, if it
        /// exposes one, is set to NULL with the definition's data type. A non-null value is stored
        /// as given, with no check against the definition's data type.
        /// </summary>
        public static MFilesAPI.PropertyValue CreatePropertyValue(this MFilesAPI.PropertyDef propertyDef, MFilesAPI.TypedValue value)
        {
            if (propertyDef == null)
                throw new Exception("Unrecognized property definition.");

            MFilesAPI.PropertyValue property = new MFilesAPI.PropertyValue();

            property.PropertyDef = propertyDef.ID;
            if (value is null)
            {
                // The ?. means nothing is set when the new PropertyValue exposes no typed value.
                property.TypedValue?.SetValueToNULL(propertyDef.DataType);
            }
            else
            {
                property.TypedValue = value;
            }
            return property;
        }

        /// <summary>
        /// Only the definition is checked. The ID overload then assigns the typed value as is, null
        /// included.
        /// </summary>
        public static MFilesAPI.PropertyValue CreateProperty(this MFilesAPI.PropertyDef prop, MFilesAPI.TypedValue value)
        {
            if (prop == null)
                throw new Exception("Unrecognized property definition.");

            return CreateProperty(prop.ID, value);
        }

        /// <summary>
        /// SetValue reads the object according to the definition's own data type, so the caller
        /// does not pass a type.
        /// </summary>
        public static MFilesAPI.PropertyValue CreateProperty(this MFilesAPI.PropertyDef prop, object value)
        {
            if (prop == null)
                throw new Exception("Unrecognized property definition.");

            MFilesAPI.PropertyValue property = new MFilesAPI.PropertyValue() { PropertyDef = prop.ID };
            property.TypedValue?.SetValue(prop.DataType, value);

            return property;
        }

        /// <summary>
        /// The definition is looked up only for its data type. The PropertyDef on the result comes
        /// straight from the ID argument.
        /// </summary>
        public static MFilesAPI.PropertyValue CreateProperty(this int prop, object value, MFilesAPI.Vault vault)
        {
            var propDef = (vault as MFilesAPI.Vault)?.PropertyDefOperations?.GetPropertyDef(prop);
            if (propDef == null)
                throw new Exception("Unrecognized property definition.");

            MFilesAPI.PropertyValue property = new MFilesAPI.PropertyValue { PropertyDef = prop };
            property.TypedValue?.SetValue(propDef.DataType, value);
            return property;
        }

        /// <summary>
        /// Creates a property value with the typed value.
        /// </summary>
        /// <param name="prop">PropertyDef</param>
        /// <param name="value">Typed value to be set</param>
        /// <returns>Returns a Property value</returns>
        public static MFilesAPI.PropertyValue CreateProperty(this int prop, MFilesAPI.TypedValue value)
        {
            // No vault lookup or null check takes place; the typed value is stored by reference as
            // given.
            MFilesAPI.PropertyValue property = new MFilesAPI.PropertyValue { PropertyDef = prop };
            property.TypedValue = value;
            return property;
        }

        /// <summary>
        /// Creates a property value from a given type and an object value
        /// </summary>
        /// <param name="prop">PropertyDef</param>
        /// <param name="dataType">Type of prop value</param>
        /// <param name="value">Object value which will be converted based on the dataType param</param>
        /// <returns>Returns a Property value</returns>
        public static MFilesAPI.PropertyValue CreateProperty(this int prop, MFilesAPI.MFDataType dataType, object value)
        {
            // The caller supplies the data type, so no vault lookup is needed. The object must fit
            // that type for SetValue.
            MFilesAPI.PropertyValue property = new MFilesAPI.PropertyValue { PropertyDef = prop };
            property.TypedValue?.SetValue(dataType, value);
            return property;
        }

        public static IEnumerable<MFilesAPI.PropertyValue> CreatePropertyValues(this MFiles.VAF.Common.ObjVerEx source, IEnumerable<PropertySetter> props, MFilesAPI.Vault vault, bool normalizeWhitespaces = true)
        {
            var result = new List<MFilesAPI.PropertyValue>();
            // A null setter list is treated as empty and yields an empty result.
            foreach (var propSetter in props ?? new List<PropertySetter>())
            {
                // An exception from any setter ends the loop, so either a full list comes back or
                // none at all.
                var propValue = source.CreatePropertyValue(propSetter, vault, normalizeWhitespaces);

                // Setters whose value has no mode give null and are dropped. For example, three
                // setters of which one has no mode yield two property values.
                if (propValue != null)
                {
                    result.Add(propValue);
                }
            }

            return result;
        }

        /// <summary>
        /// All failures, including a missing property, are rethrown as one wrapping exception with
        /// the original kept as the inner exception.
        /// </summary>
        public static MFilesAPI.PropertyValue CreatePropertyValue(this MFiles.VAF.Common.ObjVerEx source, PropertySetter propSetter, MFilesAPI.Vault vault, bool normalizeWhitespaces = true)
        {
            try
            {
                if (propSetter?.Property == null)
                    throw new Exception("Unrecognized property definition.");

                // A null Value gives a null mode, which matches no case and falls through to
                // return null.
                switch (propSetter.Value?.Mode)
                {
                    case TypedValueSettingMode.Empty:
                        return propSetter.Property.ID.CreateEmptyPropertyValue(vault);
                    case TypedValueSettingMode.Static:
                        return propSetter.Value.CreateStaticPropertyValue(propSetter.Property.ID, vault, normalizeWhitespaces);
                    case TypedValueSettingMode.Dynamic:
                        // Dynamic values are resolved against the source object, so they can take
                        // content from it.
                        return propSetter.Value.CreateDynamicPropertyValue(source, propSetter.Property.ID, normalizeWhitespaces);
                }

                return null; // Nothing to save if no mode set.
            }
            catch (Exception e)
            {
                throw new Exception($"Error setting property value.", e);
            }
        }

        /// <summary>
        /// This variant has no source object, so dynamic values are built from the vault alone.
        /// </summary>
        public static MFilesAPI.PropertyValue CreatePropertyValue(this PropertySetter propSetter, MFilesAPI.Vault vault, bool normalizeWhitespaces = true)
        {
            try
            {
                if (propSetter?.Property == null)
                    throw new Exception("Unrecognized property definition.");

                switch (propSetter.Value?.Mode)
                {
                    case TypedValueSettingMode.Empty:
                        return propSetter.Property.ID.CreateEmptyPropertyValue(vault);
                    case TypedValueSettingMode.Static:
                        return propSetter.Value.CreateStaticPropertyValue(propSetter.Property.ID, vault, normalizeWhitespaces);
                    case TypedValueSettingMode.Dynamic:
                        return propSetter.Value.CreateDynamicPropertyValue(vault, propSetter.Property.ID, normalizeWhitespaces);
                }

                return null; // Nothing to save if no mode set.
            }
            catch (Exception e)
            {
                throw new Exception($"Error setting property value.", e);
            }
        }
    }
}
