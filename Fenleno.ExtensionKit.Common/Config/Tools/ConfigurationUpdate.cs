using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using MFiles.VAF.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;
using System.IO;

namespace Fenleno.ExtensionKit.Common.Config.Tools
{
    /// <summary>
    /// Update flow built on the backup base: remap stored settings with the differences file,
    /// regenerate and save the schema, check the result, then write the settings back.
    /// </summary>
    public class ConfigurationUpdate : ConfigurationBackup, IConfigurationUpdate
    {
        /// <summary>
        /// Storage and the configuration type are passed to the base, which reads and writes
        /// settings, schema and version.
        /// </summary>
        public ConfigurationUpdate(IConfigurationStorage storage, Type configType) : base(storage, configType)
        {

        }

        /// <summary>
        /// Tries to update configuration according to version change and path to mapping file.
        /// </summary>
        /// <param name="prevVersion">Version on which current configuration is based.</param>
        /// <param name="currVersion">New version to which configuration will be updated.</param>
        /// <returns>True if operation is successful, otherwise false.</returns>
        public bool TryUpdateConfig(Version prevVersion, Version currVersion)
        {
            // Any failure in the update is logged as a warning and reported as false, so the
            // caller never sees the exception.
            try
            {
                UpdateConfig(prevVersion, currVersion);
                return true;
            }
            catch (Exception e)
            {
                SysUtils.ReportWarningToEventLog(ApplicationDefinition.Name, @"Error updating config.", e);
            }
            return false;
        }


        /// <summary>
        /// Updates configuration, schema and validates new configuration.
        /// 
        /// Tries to update configuration according to version change and path to mapping file.
        /// 
        /// Updates schema according to remapped configuration.
        /// 
        /// Validates configuration according to updated schema.
        /// </summary>
        /// <param name="prevVersion">Version on which current configuration is based.</param>
        /// <param name="currVersion">New version to which configuration will be updated.</param>
        public void UpdateConfig(Version prevVersion, Version currVersion)
        {
            //we return if new version is smaller or equal to old one.
            bool compatibilityFlag = currVersion <= prevVersion;
            // Same or older version means nothing to remap, e.g. 2.1 to 2.1 or 2.1 to 2.0 returns
            // here.
            if (compatibilityFlag) return;

            // Null means no settings were ever stored, so there is nothing to carry forward.
            var oldConfig = this.GetConfigurationFromStorage();
            if (oldConfig == null)
            {
                return; // we don't have previous version saved, got nothing to update.
            }

            // The file is read relative to the process working directory; a missing file throws
            // and the whole update stops before anything is written.
            string diffs = File.ReadAllText("config-diffs.json");
            // Map swallows its own errors and leaves the output null, which the next line treats
            // as "keep the stored settings".
            Map(prevVersion, currVersion, oldConfig, diffs, out string newConfig);
            // Falling back to the old text keeps the later comparison equal, so no write happens
            // when mapping fails.
            if (newConfig == null) newConfig = oldConfig;

            //Update schema - needs to be before validation.
            TryUpdateSchema(newConfig, out JSchema exSchema);

            //Validation of config.
            TryValidateConfig(exSchema, newConfig);

            //Update configuration.
            TryUpdateConfigurationNamedValue(oldConfig, newConfig);
        }

        /// <summary>
        /// Try to generate and update schema, while catching and handling any error accordingly.
        /// </summary>
        /// <param name="newConfig">Remapped configuration.</param>
        /// <param name="newSchema">Out parameter holding new schema.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public bool TryUpdateSchema(string newConfig, out JSchema newSchema)
        {
            // Assigned first so the out value is defined even when generation throws.
            newSchema = null; //initialize out value
            try
            {
                UpdateSchema(newConfig, out newSchema);
                return true;
            }
            catch (Exception e)
            {
                SysUtils.ReportWarningToEventLog(ApplicationDefinition.Name, @"Error updating schema and validation of remapped config.", e);
            }
            return false;
        }

        /// <summary>
        /// Updates schema corresponding to new version of configuration.
        /// </summary>
        /// <param name="newConfig">Remapped configuration.</param>
        /// <param name="newSchema">Out parameter holding new schema.</param>
        public void UpdateSchema(string newConfig, out JSchema newSchema)
        {
            // A missing old schema is only reported; the new one is still generated and compared
            // against null, which forces a write.
            JSchema oldSchema = this.GetSchemaFromStorage();
            if (oldSchema == null)
            {
                SysUtils.ReportInfoToEventLog("No schema set in Named value storage for previous version.");
            }

            // When generation fails the out schema is whatever the generator left, and nothing is
            // saved.
            if (!this.TryGenerateSchema(out newSchema))
            {
                return;
            }
            TryUpdateSchemaNamedValue(oldSchema, newSchema);
        }

        /// <summary>
        /// Map configuration to new version.
        /// </summary>
        /// <param name="prevVersion">Version on which current configuration is based.</param>
        /// <param name="currVersion">New version to which configuration will be updated.</param>
        /// <param name="prevConfig">Current configuration in string representation.</param>
        /// <param name="diffs">Difference map</param>
        /// <param name="newConfig">Remapped configuration in string representation.</param>
        /// <returns>True if successful, otherwise false.</returns>
        private bool Map(Version prevVersion, Version currVersion, string prevConfig, string diffs, out string newConfig)
        {
            bool returnValue = false;
            newConfig = null;
            try
            {
                // The differences are applied for the step from prevVersion to currVersion;
                // exceptions leave newConfig null.
                newConfig = ConfigurationMapper.Mapper.Remap(prevConfig, diffs, prevVersion, currVersion);
                SysUtils.ReportInfoToEventLog(string.Format(@"Mapped configuration json from version {0} to {1}.", prevVersion, currVersion));
                returnValue = true;

            }

            catch (Exception e)
            {
                SysUtils.ReportWarningToEventLog(ApplicationDefinition.Name, @"Error mapping configuration.", e);
            }
            return returnValue;
        }

        /// <summary>
        /// Validate new configuration. 
        /// </summary>
        private void TryValidateConfig(JSchema newSchema, string newConfig)
        {
            try
            {
                // The returned warnings are not used; only the error list is reported, and a null
                // list is treated as empty.
                var validationWarnings = ConfigurationMapper.Mapper.IsConfigurationValid(newSchema, newConfig, out IList<string> validationErrors);
                // Each error becomes its own warning entry; validation never blocks the later
                // write.
                foreach (var error in validationErrors ?? new List<string>())
                {
                    SysUtils.ReportToEventLog(ApplicationDefinition.Name, error, EventLogEntryType.Warning);
                }
                //Optional: verify no additional keys are present
                ConfigurationMapper.Mapper.AnyUnusedKeysInConfiguration(newSchema, newConfig, out var unusedKeys);
                // Logged only when the mapper returned a non-empty list of unused keys.
                if (!(unusedKeys is null || !unusedKeys.Any()))
                {
                    string unusedKeyErrorMessage = "Found unused extra key(s) in configuration:\n" + String.Join("\n", unusedKeys);
                    SysUtils.ReportToEventLog(ApplicationDefinition.Name, unusedKeyErrorMessage, EventLogEntryType.Warning);
                }
            }
            catch (Exception e)
            {
                // A null schema or malformed settings end up here as a single warning.
                SysUtils.ReportWarningToEventLog(ApplicationDefinition.Name, @"Error checking validity of configuration.", e);
            }
        }

        /// <summary>
        /// Try updating shema in Named Value Storage.
        /// </summary>
        /// <param name="oldSchema">Old schema.</param>
        /// <param name="newSchema">New generated schema.</param>
        public void TryUpdateSchemaNamedValue(JSchema oldSchema, JSchema newSchema)
        {
            try
            {
                if (this.Storage == null) return;
                //Confirm that schemas are not the same, skipping writing if it's true.
                if (newSchema!= null && newSchema.ToString() != oldSchema?.ToString())
                {
                    SetSchemaToStorage(newSchema);
                  
                }
            }
            catch (Exception e)
            {
                SysUtils.ReportWarningToEventLog(ApplicationDefinition.Name, @"Error updating schema in named value storage.", e);
            }
        }

        /// <summary>
        /// Try updating version in Named Value Storage.
        /// </summary>
        /// <param name="oldVersion">Old version.</param>
        /// <param name="newVersion">New one.</param>
        public void TryUpdateVersionNamedValue(Version oldVersion, Version newVersion)
        {
            try
            {
                if (this.Storage == null) return;
                //Confirm that versions are not the same, skipping writing if it's true.
                // Write always if there is no old version.
                if (oldVersion == null || newVersion != oldVersion)
                {
                    SetVersionToStorage(newVersion);
                    SysUtils.ReportInfoToEventLog(string.Format(@"Updated version in Named value storage from {0} to {1}.", oldVersion, newVersion));
                }
            }
            catch (Exception e)
            {
                SysUtils.ReportWarningToEventLog(ApplicationDefinition.Name, @"Error updating version in named value storage.", e);
            }
        }

        /// <summary>
        /// Updates name value in named value storage where config is stored.
        /// Does not update if it's not valid.
        /// </summary>
        /// <param name="oldConfig">Old configuration.</param>
        /// <param name="newConfig">New configuration.</param>
        public void TryUpdateConfigurationNamedValue(string oldConfig, string newConfig)
        {
            try
            {
                if (this.Storage == null) return;
                // Null or unchanged text is never written, which avoids a storage write on every
                // start.
                if (newConfig != null && newConfig != oldConfig)
                {
                    SetConfigurationToStorage(newConfig);
                    SysUtils.ReportInfoToEventLog(@"Updated configuration in Named value storage.");
                }
            }
            catch (Exception e)
            {
                SysUtils.ReportWarningToEventLog(ApplicationDefinition.Name, @"Error updating configuration in named value storage.", e);
            }
        }

    }
}
