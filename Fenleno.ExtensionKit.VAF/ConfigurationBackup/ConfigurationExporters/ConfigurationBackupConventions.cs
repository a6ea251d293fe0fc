/*
 * Extension methods fixing two backup formats: a GUID as hyphenated lowercase hex in "D" form, and
 * metadata as indented JSON via Newtonsoft.
 */
using System;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.VAF.ConfigurationBackup.NamedValueStorage;

namespace Fenleno.ExtensionKit.VAF.ConfigurationBackup.ConfigurationExporters
{
    public static class ConfigurationBackupConventions
    {
        public static string ToExportStringFormat(this Guid guid)
        {
            return $"{guid:D}";
        }

        public static string Serialize(this ConfigurationMetadata metadata)
        {
            return JsonConvert.SerializeObject(metadata, Formatting.Indented);
        }

    }
}
