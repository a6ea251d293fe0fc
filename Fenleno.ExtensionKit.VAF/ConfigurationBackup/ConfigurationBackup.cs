/*
 * Copies the vault application's stored configuration to each enabled backup destination and
 * prunes old backups. One metadata record is built per run; each enabled entry is then mapped by
 * its BackupDestination value to a vault-object or named value storage exporter, which saves the
 * configuration text with that metadata. Cleanup walks the same settings and asks each exporter to
 * remove expired backups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Extensions;
using MFilesAPI;
using Newtonsoft.Json;
using NLog;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.VAF.ConfigurationBackup.ConfigurationExporters;
using Fenleno.ExtensionKit.VAF.ConfigurationBackup.ConfigurationSettings;
using Fenleno.ExtensionKit.VAF.ConfigurationBackup.NamedValueStorage;

namespace Fenleno.ExtensionKit.VAF.ConfigurationBackup
{
    public class ConfigurationBackup
    {
        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A null vault ends the run silently, and any exception raised inside the try block,
        /// including one from reading the stored configuration, is logged as a warning rather than
        /// passed to the caller.
        /// </summary>
        public void ExecuteConfigurationBackupInBackground(Vault vault, int currentUserID, AdvancedSettings configuration)
        {
            // Handle configuration backup destinations
            if (vault == null)
            {
                return;
            }

            try
            {
                if (configuration.ConfigurationBackupSettings.Any())
                {
                    ExecuteConfigurationBackup(configuration.ConfigurationBackupSettings, vault, currentUserID);
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error executing configuration backup task.");
            }

            return;
        }

        private void ExecuteConfigurationBackup(List<ConfigurationBackupSettings> settings, Vault vault, int currentUserID)
        {
            // Read once per run as a raw string from system-admin named value storage; the same
            // string goes to every exporter.
            var confJson = NamedValueStorageOperations.GetValueFromNVS(vault, "configuration", "Fenleno.ExtensionKit.VAF.VaultApplication", MFNamedValueType.MFSystemAdminConfiguration);

            // Built once before the loop, so every destination in a run shares one ExportGuid and
            // timestamp, and a backup saved to both the vault and NVS can be matched by that ID.
            var metadata = new ConfigurationMetadata(
                user: BackupHelpers.GetUserInfo(vault, currentUserID),
                vaultGuid: Guid.Parse(vault.GetGUID()),
                createdTimestamp: DateTime.UtcNow);

            // Null and disabled entries are skipped; each destination has its own try block, so an
            // unsupported destination or an exporter error is logged and the loop moves on.
            foreach (var backupDestination in settings.Where(s => s?.Enabled ?? false))
            {
                // export configuration to storage
                try
                {
                    Log.Debug($"Eexporting configuration backup to {backupDestination?.BackupDestination}...");

                    var exporter = GetConfigurationBackupExporter(backupDestination, vault);

                    exporter.Save(metadata, confJson);

                    Log.Info($"Exported configuration backup to {backupDestination?.BackupDestination}.");

                }
                catch (Exception ex)
                {
                    Log.Warn(ex, $"Error exporting configuration backup to {backupDestination?.BackupDestination}.");
                }
            }
        }

        private static IConfigurationBackupExporter GetConfigurationBackupExporter(ConfigurationBackupSettings settings, Vault vault)
        {
            // Passes only the chosen destination's sub-settings to the exporter; any other enum
            // value throws NotSupportedException.
            return settings.BackupDestination switch
            {
                BackupDestination.Vault => new VaultBackupExporter(settings.SaveToVault, vault),
                BackupDestination.NamedValueStorage => new NvsBackupExporter(settings.SaveToNvs, vault),
                _ => throw new NotSupportedException("Selected backup destination is not supported."),
            };
        }

        /// <summary>
        /// There is no try block here, so an exception from choosing an exporter reaches the
        /// caller; a null vault or settings list returns at once.
        /// </summary>
        public void ConfigurationBackupFilesCleanup(Vault vault, List<ConfigurationBackupSettings> settings)
        {
            // Handle configuration backup files cleanup
            if (vault == null || settings == null)
            {
                return;
            }

            foreach (var backupDestination in settings.Where(s => s.Enabled))
            {
                if (backupDestination?.BackupDestination != null)
                {
                    Log.Trace($"Performing backup cleanup task for {backupDestination.BackupDestination}...");

                    var exporter = GetConfigurationBackupExporter(backupDestination, vault);

                    exporter.Cleanup();

                    Log.Trace($"Backup cleanup task for {backupDestination.BackupDestination} completed successfully.");
                }
            }
        }
    }
}
