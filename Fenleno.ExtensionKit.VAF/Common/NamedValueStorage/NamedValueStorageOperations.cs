/*
 * Extension methods on an M-Files Vault that read, write and remove single keys in its named value
 * storage. Every operation uses DefaultNamespace when no namespace is given, and the
 * configuration-value type unless told otherwise. Get, Set and Remove wrap any failure in a new
 * Exception that names the key. The Try variants call them and turn an exception into a false
 * return, and the generic TryGet also deserializes the stored string as JSON into T.
 * Null-conditional calls mean a null vault makes these paths do nothing or yield null instead of
 * throwing.
 */
using MFilesAPI;

using Newtonsoft.Json;

using System;

namespace Fenleno.ExtensionKit.VAF.Common.NamedValueStorage
{
    public static class NamedValueStorageOperations
    {
        /// <summary>
        /// Keys written without an explicit namespace go into a namespace named after the full type
        /// name of VaultApplication.
        /// </summary>
        public static readonly string DefaultNamespace = typeof(VaultApplication).FullName;
        
        /// <summary>
        /// Returns false and hands back the wrapped exception in error instead of throwing; error
        /// is null on success.
        /// </summary>
        public static bool TryRemoveValueFromNVS(this Vault vault, string key, out Exception error, string @namespace = null, MFNamedValueType namedValueType = MFNamedValueType.MFConfigurationValue)
        {
            try
            {
                error = null;
                RemoveValueFromNVS(vault, key, @namespace, namedValueType);
            }
            catch (Exception e)
            {
                error = e;
                return false;
            }

            return true;
        }

        public static void RemoveValueFromNVS(this Vault vault, string key, string @namespace = null, MFNamedValueType namedValueType = MFNamedValueType.MFConfigurationValue)
        {
            try
            {
                @namespace = @namespace ?? DefaultNamespace;
                
                // The whole namespace is read first, so removal is only requested for a key that
                // is present; an absent key is a silent no-op.
                var currentVALNamedValue = vault?.NamedValueStorageOperations?.GetNamedValues(namedValueType, @namespace);

                if (currentVALNamedValue != null && currentVALNamedValue.Contains(key))
                {
                    var names = new Strings();
                    // Index -1 adds the key at the end of the one-item name list passed to
                    // RemoveNamedValues.
                    names.Add(-1, key);

                    vault?.NamedValueStorageOperations?.RemoveNamedValues(namedValueType, @namespace, names);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error removing key '" + key + "' from named value storage.", e);
            }
        }

        /// <summary>
        /// Returns false, with value left at default(T), when the read throws or the JSON cannot be
        /// turned into T. A missing key still reads successfully as a null string, so the outcome
        /// then rests on how the deserializer treats null.
        /// </summary>
        public static bool TryGetValueFromNVS<T>(this Vault vault, string key, out T value, string @namespace = null, MFNamedValueType namedValueType = MFNamedValueType.MFConfigurationValue)
        {
            value = default;
            
            if (!vault.TryGetValueFromNVS(key, out string v, @namespace, namedValueType))
            {
                return false;
            }

            try
            {
                value = JsonConvert.DeserializeObject<T>(v);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true even when the key is absent, with value null; it returns false only when
        /// the read threw.
        /// </summary>
        public static bool TryGetValueFromNVS(this Vault vault, string key, out string value, string @namespace = null, MFNamedValueType namedValueType = MFNamedValueType.MFConfigurationValue)
        {
            try
            {
                value = vault.GetValueFromNVS(key, @namespace, namedValueType);

                return true;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }

        public static string GetValueFromNVS(this Vault vault, string key, string @namespace = null, MFNamedValueType namedValueType = MFNamedValueType.MFConfigurationValue)
        {
            try
            {
                @namespace = @namespace ?? DefaultNamespace;

                var currentVALNamedValue = vault?.NamedValueStorageOperations?.GetNamedValues(namedValueType, @namespace);

                string v = null;

                // A missing namespace result or a missing key gives null rather than an exception.
                if (currentVALNamedValue != null && currentVALNamedValue.Contains(key))
                {
                    // The cast with as yields null when the stored value is not a string.
                    v = currentVALNamedValue[key] as string;
                }

                return v;
            }
            catch (Exception e)
            {
                throw new Exception("Error getting key '" + key + "' from named value storage.", e);
            }
        }

        /// <summary>
        /// Any exception is discarded here; the caller only learns success or failure.
        /// </summary>
        public static bool TrySetValueToNVS(this Vault vault, string key, string value, string @namespace = null, MFNamedValueType namedValueType = MFNamedValueType.MFConfigurationValue)
        {
            try
            {
                vault.SetValueToNVS(key, value, @namespace, namedValueType);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void SetValueToNVS(this Vault vault, string key, string value, string @namespace = null, MFNamedValueType namedValueType = MFNamedValueType.MFConfigurationValue)
        {
            try
            {
                @namespace = @namespace ?? DefaultNamespace;

                // Only this one key is sent to SetNamedValues.
                var namedValues = new NamedValues();

                namedValues[key] = value;

                // With a null vault nothing is written and no error is raised, so TrySetValueToNVS
                // still returns true.
                vault?.NamedValueStorageOperations?.SetNamedValues(namedValueType, @namespace, namedValues);
        
            }
            catch (Exception e)
            {
                throw new Exception("Error setting " + key + " in named value storage.", e);
            }
        }
    }
}
