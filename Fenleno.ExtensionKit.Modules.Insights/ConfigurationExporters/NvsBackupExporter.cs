/*
 * Stores each backup as two entries in the vault's system named value storage under one namespace,
 * and removes them by age. Save writes the configuration text first and then the serialized
 * metadata. Cleanup reads every entry in that namespace and picks metadata entries whose timestamp
 * is older than the retention. It then removes each picked entry together with its paired
 * configuration entry.
 */
using MFilesAPI;
using NLog;
using System;
using System.Linq;
using Fenleno.ExtensionKit.Common.Extensions;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Modules.Insights.Config.ConfigurationBackup;
using Fenleno.ExtensionKit.Modules.Insights.Exceptions;

namespace Fenleno.ExtensionKit.Modules.Insights.ConfigurationExporters
{
    public class NvsBackupExporter : ConfigurationBackupExporterBase
    {
        private readonly NvsSettings _settings;
        private readonly Vault _vault;
        private static readonly new Logger Log = LogManager.GetCurrentClassLogger();

        public NvsBackupExporter(NvsSettings settings, Vault vault)
            : base(vault)
        {
            // Missing settings fall back to a new NvsSettings, so retention defaults to 30 days.
            _settings = settings ?? new();
            _vault = vault;
        }

        public override void Save(ConfigurationMetadata metadata, string configuration)
        {
            if (_vault is null)
            {
                Log.Warn("Error exporting configuration backup to NVS. Vault reference is not available.");
                return;
            }

            // The configuration is written first. If that write fails, nothing else is written, so
            // a metadata entry only exists for a configuration that was stored.
            if (!NamedValueStorageOperations.TrySetValueToNVS(_vault, ConfigurationKey(metadata), configuration, "Fenleno.ExtensionKit.VAF.VaultApplication.Insights", MFNamedValueType.MFSystemNamedValueStore))
            {
                Log.Warn($"Exporting configuration backup {metadata.ExportGuid} to NVS failed.");                
                return;
            }
            Log.Info($"New configuration backup {metadata.ExportGuid} saved to NVS by user {metadata.User.FullName}.");           

            // If this write fails, the configuration entry is left without metadata. Cleanup finds
            // backups only through metadata keys, so it never reaches that entry.
            if (!NamedValueStorageOperations.TrySetValueToNVS(_vault, MetadataKey(metadata), metadata.Serialize(), "Fenleno.ExtensionKit.VAF.VaultApplication.Insights", MFNamedValueType.MFSystemNamedValueStore))
            {
                Log.Warn($"Exporting configuration metadata {metadata.ExportGuid} to NVS failed.");
                return;
            }
            Log.Info($"Configuration metadata {metadata.ExportGuid} saved to NVS.");

        }

        public override void Cleanup()
        {
            if (_settings is null || _settings.BackupFileRetention == 0 || _vault is null)
            {
                return;
            }

            try
            {
                // Removes backups older than the retention, compared using the NvsValue timestamp
                // of their metadata entry (the configuration entry carries none). Each metadata key
                // found is then used to remove its paired configuration entry as well.
                var limit = DateTime.UtcNow.AddDays(-_settings.BackupFileRetention);
                // ToList runs the filter over every entry before any removal, so one metadata
                // value that fails to parse stops the whole pass in the catch with nothing
                // removed. A missing TimestampUtc casts to null, and null < limit is false, so
                // those entries are kept. Example: a retention of 7 keeps entries stamped within
                // the last 168 hours, measured in UTC.
                foreach (var expired in _vault.GetValuesFromNVS("Fenleno.ExtensionKit.VAF.VaultApplication.Insights", MFNamedValueType.MFSystemNamedValueStore)
                    .Where(kv => kv.Key.StartsWith("metadata_") && (DateTime?)Newtonsoft.Json.Linq.JObject.Parse(kv.Value)["TimestampUtc"] < limit).ToList())
                {
                    // Replaces every occurrence of "metadata" in the key, turning
                    // "metadata_<guid>" into "configuration_<guid>".
                    string key = expired.Key.Replace("metadata", "configuration");
                    // The configuration entry goes before its metadata entry, so the key Cleanup
                    // uses to find the pair is removed last.
                    NamedValueStorageOperations.RemoveValueFromNVS(_vault, key, "Fenleno.ExtensionKit.VAF.VaultApplication.Insights", MFNamedValueType.MFSystemNamedValueStore);
                    NamedValueStorageOperations.RemoveValueFromNVS(_vault, expired.Key, "Fenleno.ExtensionKit.VAF.VaultApplication.Insights", MFNamedValueType.MFSystemNamedValueStore);
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, $"Error deleting configuration backups older than {_settings.BackupFileRetention} days from NVS.");
            }
        }
    }
}
