/*
 * Base for backup exporters: it holds the vault and derives a backup's storage keys from its
 * ExportGuid, so the configuration and metadata of one backup share a suffix.
 */
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.ConfigurationBackup.NamedValueStorage;

namespace Fenleno.ExtensionKit.VAF.ConfigurationBackup.ConfigurationExporters
{
    public abstract class ConfigurationBackupExporterBase : IConfigurationBackupExporter
    {
        protected readonly Vault Vault;
        
        public abstract void Save(ConfigurationMetadata metadata, string configuration);
        public abstract void Cleanup();

        protected ConfigurationBackupExporterBase(Vault vault)
        {
            Vault = vault;
        }

        /// <summary>
        /// For an ExportGuid printed as g, the keys are "metadata_g" and "configuration_g"; NVS
        /// cleanup relies on this pairing when it swaps the prefix.
        /// </summary>
        protected static string MetadataKey(ConfigurationMetadata metadata) => $"metadata_{KeyBase(metadata)}";
        protected static string ConfigurationKey(ConfigurationMetadata metadata) => $"configuration_{KeyBase(metadata)}";

        private static string KeyBase(ConfigurationMetadata metadata) => metadata.ExportGuid.ToExportStringFormat() ?? "";
        
    }
}
