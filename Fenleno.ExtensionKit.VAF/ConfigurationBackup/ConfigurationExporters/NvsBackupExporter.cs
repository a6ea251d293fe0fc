/*
 * Stores configuration backups as named values in a fixed namespace and removes them after a
 * retention period. Save writes the configuration text under a configuration_ key and then the
 * serialized metadata under the matching metadata_ key. Cleanup asks the storage helper to drop
 * values older than the retention in days and, for each key it reports, removes the paired
 * metadata key.
 */
using System;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.VAF.ConfigurationBackup.ConfigurationSettings;
using Fenleno.ExtensionKit.VAF.ConfigurationBackup.NamedValueStorage;

namespace Fenleno.ExtensionKit.VAF.ConfigurationBackup.ConfigurationExporters
{
    public class NvsBackupExporter : ConfigurationBackupExporterBase
    {
        private const string ConfigurationBackupNvsNamespace = "Fenleno.ExtensionKit.VAF.VaultApplication.ConfigurationBackup";

        private readonly Vault _vault;
        private readonly NvsSettings _settings;

        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

        public NvsBackupExporter(NvsSettings settings, Vault vault) : base(vault)
        {
            // Null settings fall back to defaults, so retention is 30 days unless configured.
            _settings = settings ?? new NvsSettings();
            _vault = vault;
        }

        /// <summary>
        /// Failures are logged and end the method without throwing; metadata is written only after
        /// the configuration write succeeds, so a failed metadata write leaves a configuration
        /// entry without its metadata.
        /// </summary>
        public override void Save(ConfigurationMetadata metadata, string configuration)
        {
            if (_vault == null)
            {
                Log.Warn("Error exporting configuration backup to NVS. Vault reference is not available.");
                return;
            }

            // save configuration
            var saveConfigSuccess = NamedValueStorageOperations.TrySetValueToNVS(
                vault: _vault,
                key: ConfigurationKey(metadata),
                value: configuration, // save original string without formatting
                namespc: ConfigurationBackupNvsNamespace,
                type: MFNamedValueType.MFConfigurationValue
                );

            if (!saveConfigSuccess)
            {
                Log.Warn($"Exporting configuration backup {metadata.ExportGuid} to NVS failed.");
                return;
            }

            Log.Info($"New configuration backup {metadata.ExportGuid} saved to NVS by user {metadata.User.FullName}.");

            // save metadata
            var saveMetadataSuccess = NamedValueStorageOperations.TrySetValueToNVS(
                vault: _vault,
                key: MetadataKey(metadata),
                value: metadata.Serialize(),
                namespc: ConfigurationBackupNvsNamespace,
                type: MFNamedValueType.MFConfigurationValue
                );

            if (!saveMetadataSuccess)
            {
                Log.Warn($"Exporting configuration metadata {metadata.ExportGuid} to NVS failed.");
                return;
            }

            Log.Info($"Configuration metadata {metadata.ExportGuid} saved to NVS.");
        }


        public override void Cleanup()
        {
            // Handle backup files deletion based on age.
            if (_settings == null || 
                _settings.BackupFileRetention == 0 || 
                _vault == null)
            {
                return;
            }

            try
            {
                var deletedKeys =
                    NamedValueStorageOperations.RemoveExpiredValuesFromNVS<NvsValue>(
                        _vault,
                        ConfigurationBackupNvsNamespace,
                        MFNamedValueType.MFConfigurationValue,
                        _settings.BackupFileRetention,
                        false);

                // Each returned key has "configuration" replaced with "metadata": configuration_g
                // becomes metadata_g, the key Save wrote for the same backup.
                foreach (var metadataKey in deletedKeys)
                {
                    NamedValueStorageOperations.RemoveValueFromNVS(_vault,
                        metadataKey.Replace("configuration", "metadata"),
                        ConfigurationBackupNvsNamespace,
                        MFNamedValueType.MFConfigurationValue);
                }
            }
            catch (Exception ex)
            {
                // Any error during expiry or paired removal is logged as a warning; keys removed
                // before the error stay removed.
                Log.Warn(ex, $"Error deleting configuration backups older than {_settings.BackupFileRetention} days from NVS.");
            }
        }
    }
}
