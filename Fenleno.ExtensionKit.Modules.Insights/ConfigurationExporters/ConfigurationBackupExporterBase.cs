/*
 * Gives exporters a shared base that holds the vault and builds the key names for a backup. Both
 * keys end in the export GUID, so one backup's entries pair up as configuration_<guid> and
 * metadata_<guid>.
 */
using MFilesAPI;
using Newtonsoft.Json;
using System;
using Fenleno.ExtensionKit.Common.Extensions;

namespace Fenleno.ExtensionKit.Modules.Insights.ConfigurationExporters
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

        protected static string MetadataKey(ConfigurationMetadata metadata)
        {
            return "metadata_" + KeyBase(metadata);
        }

        protected static string ConfigurationKey(ConfigurationMetadata metadata)
        {
            return "configuration_" + KeyBase(metadata);
        }

        private static string KeyBase(ConfigurationMetadata metadata)
        {
            return metadata.ExportGuid.ToExportStringFormat() ?? "";
        }
    }

    public static class ConfigurationBackupConventions
    {
        /// <summary>
        /// The D format gives 32 lowercase hex digits in hyphen-separated groups, without braces.
        /// </summary>
        public static string ToExportStringFormat(this Guid guid)
        {
            return $"{guid:D}";
        }

        /// <summary>
        /// Produces indented JSON through Json.NET. NvsBackupExporter.Cleanup later parses this
        /// JSON to read TimestampUtc.
        /// </summary>
        public static string Serialize(this ConfigurationMetadata metadata)
        {
            return JsonConvert.SerializeObject(metadata, Formatting.Indented);
        }
    }
}
