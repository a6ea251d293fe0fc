/*
 * Holds the retention for NVS backups. NvsBackupExporter.Cleanup removes entries older than this
 * many days and removes nothing when it is zero. An exporter given no settings uses the default of
 * 30.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Insights.Config.ConfigurationBackup
{
    [DataContract]
    public class NvsSettings
    {
        [DataMember(Order = 2, Name = "BackupFileRetention")]
        [JsonConfIntegerEditor(DefaultValue = 30, Min = 0, Label = "Backup files retention", HelpText = "The maximum age, in days, to keep the backup files. Set the value to zero (0) to not remove files based on age.")]
        public int BackupFileRetention { get; set; } = 30;
    }
}
