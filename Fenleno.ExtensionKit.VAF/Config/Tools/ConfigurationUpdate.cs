/*
 * Upgrades the stored configuration and schema after the application version changes. UpdateConfig
 * remaps the stored configuration JSON from the previous to the current version using a diff file,
 * and writes it back only if the text changed. UpdateSchema regenerates the schema from the
 * configuration type and replaces the stored one when it differs. It then checks a configuration
 * against the new schema and logs errors and unused keys as warnings. The Try methods catch
 * failures and report them to the event log instead of throwing.
 */
using MFiles.VAF.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.ConfigurationMapper;
using Newtonsoft.Json.Schema;

namespace Fenleno.ExtensionKit.VAF.Config.Tools
{
    public class ConfigurationUpdate : ConfigurationBackup, IConfigurationUpdate
    {
        public ConfigurationUpdate(IConfigurationStorage storage, Type configType) : base(storage, configType)
        { }

        public bool TryUpdateConfig(Version prevVersion, Version currVersion)
        {
            try
            {
                UpdateConfig(prevVersion, currVersion);
                return true;
            }
            catch (Exception ex)
            {
                SysUtils.ReportWarningToEventLog(ApplicationDefinition.Name, "Error updating config.", ex);
                return false;
            }
        }

        public void UpdateConfig(Version prevVersion, Version currVersion)
        {
            // Example: prev 1.2.0 with curr 1.2.0 or 1.1.0 returns at once; only a newer current
            // version leads to remapping.
            if (currVersion <= prevVersion)
                return;

            var oldConfig = GetConfigurationFromStorage();
            // Nothing stored means nothing to migrate.
            if (oldConfig == null)
                return;

            // The relative path resolves against the process's current directory; a missing file
            // throws out of UpdateConfig, which TryUpdateConfig catches and logs.
            var diffs = File.ReadAllText("config-diffs.json");
            Map(prevVersion, currVersion, oldConfig, diffs, out var newConfig);
            // Map logs its own failures and leaves newConfig null; falling back to oldConfig makes
            // the write below see no change and skip it.
            newConfig = newConfig ?? oldConfig;

            // The stored version is not touched here; TryUpdateVersionNamedValue is a separate
            // call.
            TryUpdateConfigurationNamedValue(oldConfig, newConfig);
        }

        public bool TryUpdateSchema(string newConfig)
        {
            try
            {
                UpdateSchema(newConfig);
                return true;
            }
            catch (Exception ex)
            {
                SysUtils.ReportWarningToEventLog(ApplicationDefinition.Name, "Error updating schema.", ex);
                return false;
            }
        }

        public void UpdateSchema(string newConfig)
        {
            var oldSchema = GetSchemaFromStorage();

            // Without a stored schema nothing is written, so this method only replaces a schema
            // already present and never stores the first one.
            if (oldSchema == null)
            {
                SysUtils.ReportInfoToEventLog("No schema set in Named value storage.");
                return;
            }

            var generated = TryGenerateSchema(out var newSchema);
            if (!generated)
                return;

            TryUpdateSchemaNamedValue(oldSchema, newSchema);
            // Validation runs even when the stored schema was left unchanged, and newConfig is
            // checked against the freshly generated schema rather than the stored one.
            TryValidateSchema(newSchema, newConfig);
        }

        private bool Map(Version prevVersion, Version currVersion, string prevConfig, string diffs, out string newConfig)
        {
            var success = false;
            newConfig = null;
            try
            {
                newConfig = Mapper.Remap(prevConfig, diffs, prevVersion, currVersion);
                SysUtils.ReportInfoToEventLog($"Mapped configuration json from version {prevVersion} to {currVersion}.");
                success = true;
            }
            catch (Exception ex)
            {
                SysUtils.ReportWarningToEventLog(ApplicationDefinition.Name, "Error mapping configuration.", ex);
                success = false;
            }

            return success;
        }

        private void TryValidateSchema(JSchema newSchema, string newConfig)
        {
            try
            {
                // Each validation error becomes its own warning entry; a null error list is
                // treated as empty.
                var valid = Mapper.IsConfigurationValid(newSchema, newConfig, out var errors);
                foreach (var error in (errors ?? new List<string>()))
                {
                    SysUtils.ReportToEventLog(ApplicationDefinition.Name, error, EventLogEntryType.Warning);
                }

                var anyUnusedKeys = Mapper.AnyUnusedKeysInConfiguration(newSchema, newConfig, out var unusedKeys);

                if (unusedKeys != null && unusedKeys.Any())
                {
                    var msg = "Found unused extra key(s) in configuration:\n" + string.Join("\n", unusedKeys);
                    SysUtils.ReportToEventLog(ApplicationDefinition.Name, msg, EventLogEntryType.Warning);
                }
            }
            catch (Exception ex)
            {
                SysUtils.ReportWarningToEventLog(ApplicationDefinition.Name, "Error checking validity of configuration.", ex);
            }
        }

        public void TryUpdateSchemaNamedValue(JSchema oldSchema, JSchema newSchema)
        {
            try
            {
                if (Storage == null)
                    return;

                if (newSchema == null)
                    return;

                // Schemas are compared by their serialized text, so any textual difference counts
                // as a change.
                if (newSchema.ToString() == oldSchema?.ToString())
                    return;

                SetSchemaToStorage(newSchema);
                SysUtils.ReportInfoToEventLog("Updated schema in Named value storage.");
            }
            catch (Exception ex)
            {
                SysUtils.ReportWarningToEventLog(ApplicationDefinition.Name, "Error updating schema in named value storage.", ex);
            }
        }

        public void TryUpdateVersionNamedValue(System.Version oldVersion, System.Version newVersion)
        {
            try
            {
                if (Storage == null)
                    return;

                // Example: old 1.0.0 with new 1.0.1 writes; new 1.0.0 or 0.9.0 is skipped; a null
                // old version always writes.
                if (oldVersion != null && newVersion <= oldVersion)
                    return;

                SetVersionToStorage(newVersion);
                SysUtils.ReportInfoToEventLog("Updated version in Named value storage.");
            }
            catch (Exception ex)
            {
                SysUtils.ReportWarningToEventLog(ApplicationDefinition.Name, "Error updating version in named value storage.", ex);
            }
        }

        public void TryUpdateConfigurationNamedValue(string oldConfig, string newConfig)
        {
            try
            {
                if (Storage == null)
                    return;

                if (newConfig == null)
                    return;

                // Plain string equality, so a remap that changes only whitespace still counts as a
                // change and is written.
                if (newConfig == oldConfig)
                    return;

                SetConfigurationToStorage(newConfig);
                SysUtils.ReportInfoToEventLog("Updated configuration in Named value storage.");
            }
            catch (Exception ex)
            {
                SysUtils.ReportWarningToEventLog(ApplicationDefinition.Name, "Error updating configuration in named value storage.", ex);
            }
        }
    }
}
