/*
 * Computes and stores auto-numbers for one configured property. Execute and Next start from
 * Current, which either searches the vault for the highest existing value or reads the last stored
 * value from named value storage; the new number is then written back through Persist. Storage
 * holds one JSON record per property under a shared namespace, and its Filters dictionary maps
 * each grouping filter string to that group's last number, so objects in different groups count
 * independently. The constructor must receive a configured numbering type, which later selects the
 * parser used on stored strings.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.AutoNumbering.NumberingTypes;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.Extensions.VAF.Numbering;
using Fenleno.ExtensionKit.Common.Extensions.VAFMFiles.Values;
using Fenleno.ExtensionKit.Common.Numbering;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties.Config;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.Modules.AutoNumberingProperties
{
    /// <summary>
    /// Keeps the numbering type and property taken from config at construction; the storage helpers
    /// are static and receive the property as an argument.
    /// </summary>
    public class AutoNumber : BaseNumber
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        public const string NvsNamespace = "Fenleno.ExtensionKit.VAF.AutoNumbering";

        /// <summary>
        /// The key is the property ID prefixed with "Property", so ID 1050 gives "Property1050"; it
        /// does not depend on the object, so all objects share one record per property.
        /// </summary>
        public static string NvsKey(MFIdentifier prop) => $"Property{prop?.ID}";


        public AutoNumber(AutoNumberingConfig config)
        {
            // Fails fast on a missing config or numbering type, since
            // GetNumberFromNamedValueStorage switches on NumberingType and has no null case.
            if (config?.NumberingType == null)
                throw new InvalidOperationException("Auto numbering not configured.");

            NumberingType = config.NumberingType.Value;

            Property = config.Property;

        }




        /// <summary>
        /// When the calculated next value equals the current one, including both being null,
        /// nothing is written. Persist throws rather than returning false on write errors, so
        /// current is returned only when obj or config is null.
        /// </summary>
        public INumbering Execute(ObjVerEx obj, AutoNumberingTypeConfig config)
        {

            var current = Current(obj, config);

            // Calculate the next number
            var next = config?.CalculateVersionNumber(current, obj, Property);

            // Verify
            if (next?.Value == current?.Value)
                return next;

            // Persist in NVS
            if (Persist(obj, config, next))
                return next;
            else
                return current;


        }

        /// <summary>
        /// Gets the current maximum auto numbering value.
        /// </summary>
        /// <returns></returns>
        public INumbering Current(ObjVerEx obj, AutoNumberingTypeConfig config)
        {
            // No  parameters provided.
            if (obj == null || config == null)
                return null;

            // No groups, Always Search
            if (config.AlwaysSearch)
                return config.GetMaxFromVault(obj, Property);

            // NVS persisted number for object.
            return GetNumberFromNamedValueStorage(obj, config);
        }



        /// <summary>
        /// Gets the next auto numbering value (increments current).
        /// </summary>
        /// <returns></returns>
        public INumbering Next(ObjVerEx obj, AutoNumberingTypeConfig config)
        {
            // Get cached value
            var value = Current(obj, config);

            // Current is called a second time to get a result to increment, so value keeps the
            // unincremented number as the fallback returned when Persist reports false.
            var next = Current(obj, config);

            // Increment
            if (next != null)
                next.Increment(config?.ValueIncrement.ToString());

            // Update NVS
            if (Persist(obj, config, next))
                return next;
            else
                return value;
        }

        /// <summary>
        /// Persists value to NVS.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="config"></param>
        /// <param name="value"></param>
        public bool Persist(ObjVerEx obj, AutoNumberingTypeConfig config, INumbering value)
        {
            // Returns false without writing when obj or config is null; otherwise it returns true
            // or throws, because TrySetNumberToNVS rethrows.
            if (obj == null || config == null)
                return false;

            // Errors while writing are logged and thrown, so an already used number is never
            // returned.
            return TrySetNumberToNVS(config, value, obj, Property);
        }












        /// <summary>
        /// Gets the next numbering value from named value storage.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        private INumbering GetNumberFromNamedValueStorage(ObjVerEx obj, AutoNumberingTypeConfig config)
        {
            // Null here means there is no stored number for this property and group, and callers
            // treat that as no current value.
            if (!TryGetNumberFromNVS(config, obj, Property, out string valueString))
                return null;

            // Parsing follows the numbering type fixed at construction; a stored string that fails
            // to parse yields null rather than an error.
            switch (NumberingType)
            {
                case NumberingType.Simple:
                    return SimpleNumbering.TryParse(valueString, config?.NumberFormat, out var num) ?
                        num
                        : null;

                case NumberingType.TwoPart:
                    return TwoPartNumbering.TryParse(valueString, config?.NumberFormat, out var prefixedNum) ?
                        prefixedNum
                        : null;

                case NumberingType.Semantic:
                    return SemanticNumbering.TryParse(valueString, config?.NumberFormat, out var semantic) ?
                        semantic
                        : null;

                case NumberingType.Custom:
                    // Custom numbering needs the integer minimum and maximum that only
                    // CustomNumberingConfig carries, so any other config type is rejected.
                    var customConfig = config as CustomNumberingConfig;
                    if (customConfig == null)
                        throw new InvalidOperationException("Invalid numbering type.");

                    return new CustomNumbering(valueString, customConfig.NumberFormat, customConfig.IntegerMin, customConfig.IntegerMax);

                default:
                    throw new InvalidOperationException("Invalid numbering type.");
            }
        }



        /// <summary>
        /// Tries to get the next number from NVS.
        /// </summary>
        /// <returns></returns>
        private static bool TryGetNumberFromNVS(AutoNumberingTypeConfig config, ObjVerEx obj, MFIdentifier prop, out string val)
        {
            val = null;

            // Fails when the property record is absent, blank or has no Filters dictionary.
            if (config == null || !TryGetValueFromNVS(obj, prop, out AutoNumberPropertyValues valueFromNVS) || valueFromNVS?.Filters == null)
                return false;

            // The object's grouping filter string selects its counter; without grouping conditions
            // the empty string is the key, so all ungrouped objects share one entry.
            var filters = config.GroupingSearchConditions(obj, prop)?.FilterString ?? string.Empty;

            if (!valueFromNVS.Filters.ContainsKey(filters))
                return false;

            val = valueFromNVS.Filters[filters];
            return true;
        }



        /// <summary>
        /// Tries to set value.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="obj"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        private static bool TrySetNumberToNVS(AutoNumberingTypeConfig config, INumbering number, ObjVerEx obj, MFIdentifier prop)
        {
            try
            {
                SetNumberToNVS(config, number, obj, prop);
                return true;
            }
            catch (Exception ex)
            {
                // Logged as a warning and rethrown, so this method returns true or throws, never
                // false.
                _logger.Warn(ex, "Error updating value of auto number property {Property} in named value storage.", prop);
                throw;
            }
        }

        /// <summary>
        /// Sets value to NVS.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="obj"></param>
        /// <param name="prop"></param>
        private static void SetNumberToNVS(AutoNumberingTypeConfig config, INumbering number, ObjVerEx obj, MFIdentifier prop)
        {
            // Writes nothing when any input is missing or the property has no ID, yet
            // TrySetNumberToNVS still reports success in that case.
            if (config == null || number == null || obj == null || prop == null || !prop.IsIDAvailable)
                return;

            // Read-modify-write: the existing record is loaded so that counters stored for other
            // groups survive when the whole record is serialized back.
            TryGetValueFromNVS(obj, prop, out AutoNumberPropertyValues value);


            value = value ?? new AutoNumberPropertyValues();
            value.Filters = value.Filters ?? new Dictionary<string, string>();

            var filters = config.GroupingSearchConditions(obj, prop)?.FilterString ?? string.Empty;

            // Overwrites only this group's entry with the number's string form, which
            // GetNumberFromNamedValueStorage later parses back.
            value.Filters[filters] = number.ToString();


            var currentValueString = JsonConvert.SerializeObject(value);

            NamedValueStorageOperations.SetValueToNVS(obj.Vault, NvsKey(prop), currentValueString,
                NvsNamespace, MFNamedValueType.MFSystemIndependentData);
        }

        /// <summary>
        /// Tries to get value from NVS.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="prop"></param>
        /// <param name="nvsValue"></param>
        /// <returns></returns>
        private static bool TryGetValueFromNVS(ObjVerEx obj, MFIdentifier prop, out AutoNumberPropertyValues nvsValue)
        {
            nvsValue = null;

            if (obj == null || prop == null || !prop.IsIDAvailable)
                return false;

            if (!NamedValueStorageOperations.TryGetValueFromNVS(obj.Vault, NvsKey(prop), out string value, NvsNamespace, MFNamedValueType.MFSystemIndependentData)
                || string.IsNullOrWhiteSpace(value))
                return false;

            // Malformed JSON makes DeserializeObject throw, and nothing here catches it.
            nvsValue = JsonConvert.DeserializeObject<AutoNumberPropertyValues>(value);

            if (nvsValue?.Filters == null)
                return false;

            return true;
        }
    }
}
