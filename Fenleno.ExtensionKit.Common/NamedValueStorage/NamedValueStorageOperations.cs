/*
 * Vault extension methods that read, write and remove string values in M-Files named value
 * storage, plus a sweep that deletes aged JSON entries. Each throwing method catches any failure
 * and rethrows it wrapped in an Nvs exception that carries the namespace, the value type and,
 * where there is one, the key. Each Try method calls its throwing counterpart and turns any
 * exception into a false result. A null vault, or a vault whose NamedValueStorageOperations is
 * null, is not an error: reads return null or an empty list, and writes and removals do nothing.
 * Single-key reads and removals fetch the whole namespace first and look the key up in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Newtonsoft.Json;
using NLog;
using Fenleno.ExtensionKit.Common.NamedValueStorage.Exceptions;

namespace Fenleno.ExtensionKit.Common.NamedValueStorage
{
    public static class NamedValueStorageOperations
    {
        #region Logging

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion
        /// <summary>
        /// The returned error is the wrapped NvsRemoveAtKeyException from RemoveValueFromNVS, and
        /// it is null on success. A null namespace is passed through unchanged.
        /// </summary>
        public static bool TryRemoveValueFromNVS(this Vault vault, string key, out Exception error, string @namespace = null, MFNamedValueType namedValueType = MFNamedValueType.MFWindowsNamedValueType)
        {
            try
            {
                error = null;
                vault.RemoveValueFromNVS(key, @namespace, namedValueType);
            }
            catch (Exception ex)
            {
                error = ex;
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Removes a key from the Named Value Storage. Non existent keys are ignored.
        /// </summary>
        /// <param name="vault">Connected vault.</param>
        /// <param name="key">Unique value within namespace associated with value.</param>
        /// <param name="namedValueType">Value's owned by persona type</param>
        /// <param name="namespace">Value's store name.</param>
        /// <exception cref="NvsRemoveAtKeyException">Error removing the value at key from NVS.</exception>
        public static void RemoveValueFromNVS(this Vault vault, string key, string @namespace, MFNamedValueType namedValueType = MFNamedValueType.MFWindowsNamedValueType)
        {
            try
            {
                if (vault?.NamedValueStorageOperations != null)
                {
                    var namedValues = vault.NamedValueStorageOperations.GetNamedValues(namedValueType, @namespace);
                    // Because of this existence check, a missing key never reaches
                    // RemoveNamedValues, so removing an absent key returns normally.
                    if (namedValues != null && namedValues.Contains(key))
                    {
                        var strings = new StringsClass();
                        // Index -1 appends the key to the otherwise empty list of names to remove.
                        strings.Add(-1, key);

                        vault.NamedValueStorageOperations?.RemoveNamedValues(namedValueType, @namespace, strings);
                    }
                }
            }
            catch (Exception e)
            {
                throw new NvsRemoveAtKeyException(@namespace, namedValueType, key, e);
            }
        }

        /// <summary>
        ///     Retrieves a value from the Named Value Storage.
        /// </summary>
        /// <typeparam name="T">Return type of value.</typeparam>
        /// <param name="vault">Connected vault.</param>
        /// <param name="value">Retrieved and deserialized value.</param>
        /// <param name="key">Unique value within namespace associated with value.</param>
        /// <param name="namedValueType">Value's owned by persona type</param>
        /// <param name="namespace">Value's store name.</param>
        /// <returns>True value was retrieved and deserialized. Otherwise, false.</returns>
        public static bool TryGetValueFromNVS<T>(this Vault vault, string key, out T value, string @namespace = null, MFNamedValueType namedValueType = MFNamedValueType.MFWindowsNamedValueType)
        {
            // Assigned first so that every false return leaves value at default(T).
            value = default;

            // The string overload reports true for a missing key, with a null string. Json.NET
            // throws when asked to deserialize null, so the catch below turns a missing key into
            // false.
            if (!TryGetValueFromNVS(vault, key, out var valueString, @namespace, namedValueType))
            {
                return false;
            }

            try
            {
                value = JsonConvert.DeserializeObject<T>(valueString);
            }
            catch (Exception)
            {
                // JSON that is malformed or cannot be converted to T also ends here. Value stays
                // at default(T) because the assignment never completed.
                return false;
            }

            return true;

        }

        public static bool TryGetValueFromNVS(this Vault vault, string key, out string value, string @namespace = null, MFNamedValueType namedValueType = MFNamedValueType.MFWindowsNamedValueType)
        {
            try
            {
                // True means only that no exception occurred. A missing key, a null vault or a
                // stored value that is not a string all give true with a null value.
                value = vault.GetValueFromNVS(key, @namespace, namedValueType);
                return true;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        ///     Retrieves a value from the Named Value Storage.
        /// </summary>
        /// <param name="vault">Connected vault.</param>
        /// <param name="key">Unique value within namespace associated with value.</param>
        /// <param name="namedValueType">Value's owned by persona type</param>
        /// <param name="namespace">Value's store name.</param>
        /// <exception cref="NvsGetValueAtKeyException">Error getting the value from NVS.</exception>
        public static string GetValueFromNVS(this Vault vault, string key, string @namespace, MFNamedValueType namedValueType = MFNamedValueType.MFWindowsNamedValueType)
        {
            try
            {
                if (vault?.NamedValueStorageOperations != null)
                {
                    var namedValues = vault.NamedValueStorageOperations.GetNamedValues(namedValueType, @namespace);
                    // The as cast makes a stored value that is not a string come back as null
                    // instead of throwing.
                    return namedValues != null
                           && namedValues.Contains(key)
                            ? namedValues[key] as string
                            : default;
                }
            }
            catch (Exception e)
            {
                throw new NvsGetValueAtKeyException(@namespace, namedValueType, key, e);
            }

            // Reached only when the vault or its NamedValueStorageOperations is null.
            return default;
        }

        /// <summary>
        /// On failure result is null. By contrast, an empty namespace or a null vault gives true
        /// with an empty sequence.
        /// </summary>
        public static bool TryGetValuesFromNVS(this Vault vault, string @namespace, out IEnumerable<KeyValuePair<string, string>> result, MFNamedValueType namedValueType = MFNamedValueType.MFWindowsNamedValueType)
        {
            try
            {
                result = vault.GetValuesFromNVS(@namespace, namedValueType);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        ///     Retrieves all values from the Named Value Storage.
        /// </summary>
        /// <param name="vault">Connected <see cref="Vault"/>.</param>
        /// <param name="namespace">Values namespace.</param>
        /// <param name="namedValueType">Values type</param>
        /// <returns>Read only key-value pair from NVS.</returns>
        /// <exception cref="NvsGetValuesException">Error getting values from NVS.</exception>
        public static IEnumerable<KeyValuePair<string, string>> GetValuesFromNVS(this Vault vault, string @namespace, MFNamedValueType namedValueType = MFNamedValueType.MFWindowsNamedValueType)
        {
            var result = new List<KeyValuePair<string, string>>();

            try
            {
                // A null vault, null operations or a null collection all end at the early return
                // with an empty list.
                var namedValues = vault?.NamedValueStorageOperations?.GetNamedValues(namedValueType, @namespace);

                if (namedValues == null)
                {
                    return result;
                }

                var namedValueNames = namedValues?.Names ?? new StringsClass();

                foreach (object valueNameObj in namedValueNames)
                {
                    // Names that are not strings are skipped. Values that are not strings are
                    // added with a null value.
                    if (valueNameObj is string valueName)
                    {
                        result.Add(new KeyValuePair<string, string>(valueName, namedValues[valueName] as string));
                    }
                }
            }
            catch (Exception e)
            {
                throw new NvsGetValuesException(@namespace, namedValueType, e);
            }

            // The list is filled before returning, so callers enumerate a snapshot, and any
            // storage error surfaces here rather than during their enumeration.
            return result;
        }

        /// <summary>
        /// Unlike TryRemoveValueFromNVS, this method discards the exception, so a caller only
        /// learns that the write failed.
        /// </summary>
        public static bool TrySetValueToNVS(this Vault vault, string key, string value, string @namespace = null, MFNamedValueType namedValueType = MFNamedValueType.MFWindowsNamedValueType)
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

        /// <summary>
        ///     Sets a value to the Named Value Storage.
        /// </summary>
        /// <param name="vault">Connected vault.</param>
        /// <param name="key">Unique value within namespace associated with value.</param>
        /// <param name="value">Value to store.</param>
        /// <param name="namedValueType">Value's owned by persona type</param>
        /// <param name="namespace">Value's store name.</param>
        /// <exception cref="NvsSetValueAtKeyException">Error setting the value to NVS.</exception>
        public static void SetValueToNVS(this Vault vault, string key, string value, string @namespace, MFNamedValueType namedValueType = MFNamedValueType.MFWindowsNamedValueType)
        {
            try
            {
                // The collection holds only this key. The null-vault check comes afterwards, so
                // with no vault or no operations nothing is written and no exception is raised.
                var namedValues = new NamedValuesClass
                {
                    [key] = value
                };

                if (vault != null)
                {
                    vault.NamedValueStorageOperations?.SetNamedValues(namedValueType, @namespace, namedValues);
                }
            }
            catch (Exception e)
            {
                throw new NvsSetValueAtKeyException(@namespace, namedValueType, key, e);
            }
        }

        /// <summary>
        /// Deletes each entry in the namespace whose JSON, read as T, has no timestamp or one older
        /// than maxAgeDays. With continueOnError set, failures are logged as warnings and the sweep
        /// goes on; otherwise the first failure is thrown.
        /// </summary>
        public static void RemoveExpiredValuesFromNVS<T>(this Vault vault, string @namespace, MFNamedValueType namedValueType, int maxAgeDays, bool continueOnError)
        where T : NvsValue
        {
            List<KeyValuePair<string, string>> entries = null;
            try
            {
                // GetValuesFromNVS already wraps its failures in NvsGetValuesException, so the
                // exception thrown below wraps one of the same type.
                entries = vault.GetValuesFromNVS(@namespace, namedValueType)?.ToList();
            }
            catch (Exception e)
            {
                if(continueOnError)
                {
                    Logger.Warn(e, "Error getting {Type} values from NVS namespace {Namespace}.", namedValueType, @namespace);
                }
                else
                {
                    throw new NvsGetValuesException(@namespace, namedValueType, e);
                }
            }

            // After a logged read failure entries is still null. Replacing it with an empty list
            // lets the loop run zero times.
            entries = entries ?? new List<KeyValuePair<string, string>>();

            if(!entries.Any())
            {
                Logger.Trace("No {Type} values found in NVS namespace {Namespace}.", namedValueType, @namespace);
            }

            foreach (var keyValue in entries)
            {
                // Entries are handled one at a time in the order returned. Without
                // continueOnError, an exception from one entry stops the remaining ones.
                RemoveExpiredValueFromNVS<T>(vault, keyValue.Key, keyValue.Value, @namespace, namedValueType, maxAgeDays, continueOnError);
            }
        }

        private static void RemoveExpiredValueFromNVS<T>(Vault vault, string key, string value, string @namespace, MFNamedValueType type, int maxAgeDays, bool continueOnError)
        where T : NvsValue
        {
            try
            {
                // A value that is not valid JSON for T throws here and goes to the catch, so it is
                // reported rather than removed.
                var obj = JsonConvert.DeserializeObject<T>(value);

                // A literal null JSON value gives a null object and is removed, just like a
                // missing timestamp. Example with maxAgeDays 30: the cutoff is the current UTC
                // time minus 30 days, so an entry stamped 31 days ago is removed and one stamped
                // 29 days ago is kept. With maxAgeDays 0, any entry stamped before now is removed.
                if (obj?.TimestampUtc == null || obj.TimestampUtc < DateTime.UtcNow.AddDays(-maxAgeDays))
                {
                    // RemoveValueFromNVS reads the namespace again and checks for the key before
                    // removing it.
                    vault.RemoveValueFromNVS(key, @namespace, type);
                    Logger.Trace("Removed {Type} key {Key} from NVS namespace {Namespace}.", type, key, @namespace);
                }
            }
            catch (Exception e)
            {
                if(continueOnError)
                {
                    Logger.Warn(e, "Error removing {Type} key {Key} from NVS namespace {Namespace}.", type, key, @namespace);
                }
                else
                {
                    // When the removal itself failed, the inner exception is already an
                    // NvsRemoveAtKeyException for the same key.
                    throw new NvsRemoveAtKeyException(@namespace, type, key, e);
                }
            }
        }
    }
}
