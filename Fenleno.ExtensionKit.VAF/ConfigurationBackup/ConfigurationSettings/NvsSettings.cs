/*
 * Settings for named value storage backups, holding only the retention in days;
 * NvsBackupExporter.Cleanup removes nothing when it is 0, and the editor forbids negative values.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.ConfigurationBackup.ConfigurationSettings
{
    [DataContract]
    public class NvsSettings
    {
        /// <summary>
        /// Gets or sets backup file retention.
        /// </summary>
        [DataMember(Order = 2, Name = "BackupFileRetention")]
        [JsonConfIntegerEditor(DefaultValue = 30, Min = 0, Label = "Backup files retention", HelpText = "The maximum age, in days, to keep the backup files. Set the value to zero (0) to not remove files based on age.")]
        public int BackupFileRetention { get; set; } = 30;
    }
}
