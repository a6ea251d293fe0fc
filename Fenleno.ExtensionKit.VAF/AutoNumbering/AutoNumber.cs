/*
 * Produces and remembers the next auto number for one property. The constructor fixes the
 * numbering type and property, and Execute then reads the current number, asks the configuration
 * for the next one and stores it. The current number comes either from a vault search or from
 * named value storage. In storage, each property has one JSON entry holding a separate counter for
 * each grouping filter string. A write loads the whole entry, replaces one group's value and
 * writes it back, and storage errors are logged and rethrown to the caller.
 */
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using Serilog;
using System;
using System.Collections.Generic;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using static Fenleno.ExtensionKit.VAF.Common.NamedValueStorage.NamedValueStorageOperations;
using Fenleno.ExtensionKit.VAF.Config.AutoNumbering.NumberingTypes;
using Fenleno.ExtensionKit.VAF.Common.NamedValueStorage;
using Fenleno.VAF.Helpers.Extensions;
using Newtonsoft.Json;

namespace Fenleno.ExtensionKit.VAF.AutoNumbering
{
    /// <summary>
    /// Class for handling unique version numbering
    /// </summary>
    public class AutoNumber : BaseNumber
    {
        /// <summary>
        /// Namespace of the named values holding stored numbers; reads and writes both use it, so
        /// changing it leaves existing stored numbers unreachable.
        /// </summary>
        public const string NvsNamespace = "Fenleno.ExtensionKit.VAF.AutoNumbering";
        /// <summary>
        /// One named value per property: property ID 1050 gives the key Property1050, and a null
        /// identifier gives just Property.
        /// </summary>
        public static string NvsKey(MFIdentifier prop) => $"Property{prop?.ID}";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="config">Configuration file</param>
        public AutoNumber(Config.AutoNumbering.AutoNumberingConfig config)
        {
            // A config without a numbering type is rejected here, since
            // GetNumberFromNamedValueStorage dispatches on NumberingType to parse stored text.
            if (config?.NumberingType == null) { throw new Exception("Auto numbering not configured."); }
            NumberingType = config.NumberingType.Value;
            Property = config.Property;
        }

        /// <summary>
        /// Entry method called for generating new number
        /// </summary>
        /// <param name="obj">Object</param>
        /// <param name="config">Numbering configuration</param>
        /// <returns>Next number based on configuration</returns>
        public INumbering Execute(ObjVerEx obj, AutoNumberingConfig config)
        {
            var current = Current(obj, config);
            var next = config?.CalculateVersionNumber(current, obj, Property);

            // When nothing is stored and the configuration yields no number, both sides are null
            // and null is returned without a write.
            if (current?.Value == next?.Value) { return next; }

            // Persist only returns false when obj or config is null, because storage errors are
            // rethrown instead.
            if (Persist(obj, config, next)) { return next; }
            else { return current; }
        }

        /// <summary>
        /// Get currently defined number
        /// </summary>
        /// <param name="obj">Object</param>
        /// <param name="config">Numbering configuration</param>
        public INumbering Current(ObjVerEx obj, AutoNumberingConfig config)
        {
            if (obj == null || config == null) { return null; }

            // AlwaysSearch takes the highest existing number found in the vault on every call,
            // ignoring the stored counter.
            if (config.AlwaysSearch)
            {
                return config.GetMaxFromVault(obj, Property);
            }
            else {
                return GetNumberFromNamedValueStorage(obj, config);
            }
           
        }

        /// <summary>
        /// Get next number and update NVS.
        /// </summary>
        /// <param name="obj">Object</param>
        /// <param name="config">Numbering configuration</param>
        public INumbering Next<T>(ObjVerEx obj, AutoNumberingConfig config)
        {
            var current = Current(obj, config);

            var next = Current(obj, config);
            // A missing current number leaves next null, which the write step skips, so the method
            // then returns null.
            next?.Increment(config?.ValueIncrement.ToString());

            if (Persist(obj, config, next))
            {
                return next;
            }
            else {
                return current;
            }
        }

        /// <summary>
        /// Save number to NVS.
        /// </summary>
        public bool Persist(ObjVerEx obj, AutoNumberingConfig config, INumbering value)
        {
            // Returns false when there is nothing to save against, so callers fall back to the current number.
            if (obj == null || config == null) { return false; }
            else { return TrySetNumberToNVS(config, value, obj, Property); }
        }

        private INumbering GetNumberFromNamedValueStorage(ObjVerEx obj, AutoNumberingConfig config)
        {
            // A missing entry or missing group gives null, and so does stored text that fails to
            // parse below, so callers see all three alike.
            if (!TryGetNumberFromNVS(config, obj, Property, out var val)) { return null; }

            // The type comes from the constructor's config while the number format comes from the
            // config passed in.
            switch (NumberingType)
            {
                case NumberingType.Simple:
                    if (!SimpleNumbering.TryParse(val, out var simpleNr)) { return null; }
                    return simpleNr;

                case NumberingType.TwoPart:
                    if (!TwoPartNumbering.TryParse(val, config.NumberFormat, out var twoPartNr)) { return null; }
                    return twoPartNr;

                case NumberingType.Semantic:
                    if (!SemanticNumbering.TryParse(val, config.NumberFormat, out var semanticNr)) { return null; }
                    return semanticNr;

                case NumberingType.Custom:
                    var customConfig = (config as CustomNumberingConfig); 
                    // Custom numbers are constructed from the stored text with the custom config's
                    // integer bounds rather than parsed with a TryParse.
                    return new CustomNumbering(val, config.NumberFormat, customConfig.IntegerMin, customConfig.IntegerMax);

                default:
                    throw new ArgumentOutOfRangeException("NumberingType", "Invalid version type.");
            }
        }

        #region NVS
        private static bool TryGetNumberFromNVS(AutoNumberingConfig config, ObjVerEx obj, MFIdentifier prop, out string val)
        {
            val = null;
            if (config == null) { return false; }
            if ((!TryGetValueFromNVS(obj, prop, out var value)) || (value?.Filters == null)) {return false;}

            // The grouping conditions' filter string picks the counter, so objects with different
            // grouping values count separately; with no grouping the key is an empty string.
            string key = config.GroupingSearchConditions(obj, prop)?.FilterString ?? string.Empty;

            if (!value.Filters.ContainsKey(key)) { return false; }

            val = value.Filters[key];
            return true;
        }

        private static bool TrySetNumberToNVS(AutoNumberingConfig config, INumbering ver, ObjVerEx obj, MFIdentifier prop)
        {
            try
            {
                SetNumberToNVS(config, ver, obj, prop);
                return true;
            }
            catch (Exception ex)
            {
                // Storage failures are logged and thrown, so an already used number is never
                // returned.
                Log.Warning(ex, "Error updating value of auto number property {Property} in named value storage.", prop);
                throw;
            }
        }

        private static void SetNumberToNVS(AutoNumberingConfig config, INumbering ver, ObjVerEx obj, MFIdentifier prop)
        {
            // Null input or a property without an ID returns without writing anything, and
            // TrySetNumberToNVS still reports success.
            if (config == null || ver == null || obj == null || prop == null || !prop.IsIDAvailable) { return; }

            // The existing entry is loaded first so counters of other groups survive the write; a
            // missing entry is replaced by a new empty one.
            TryGetValueFromNVS(obj, prop, out var value);
            value = value ?? new AutoNumberPropertyValues();
            value.Filters = value.Filters ?? new Dictionary<string, string>();
            string key = config.GroupingSearchConditions(obj, prop)?.FilterString ?? string.Empty;

            value.Filters[key] = ver.ToString();

            string val = JsonConvert.SerializeObject(value);
            SetValueToNVS(obj.Vault, NvsKey(prop), val, NvsNamespace, MFNamedValueType.MFSystemManagedNamedValueType);
        }

        private static bool TryGetValueFromNVS(ObjVerEx obj, MFIdentifier prop, out AutoNumberPropertyValues nvsValue)
        {
            nvsValue = null;

            if (obj == null || prop == null || !prop.IsIDAvailable) { return false; }
            if ((!NamedValueStorageOperations.TryGetValueFromNVS(obj.Vault, NvsKey(prop), out var val, NvsNamespace, MFNamedValueType.MFSystemManagedNamedValueType)) || (string.IsNullOrWhiteSpace(val))) { return false; }

            // Invalid JSON makes DeserializeObject throw; JSON without Filters is treated as if no
            // entry existed.
            nvsValue = JsonConvert.DeserializeObject<AutoNumberPropertyValues>(val);
            if (nvsValue?.Filters == null) { return false; }

            return true;
        }
        #endregion
    }
}
