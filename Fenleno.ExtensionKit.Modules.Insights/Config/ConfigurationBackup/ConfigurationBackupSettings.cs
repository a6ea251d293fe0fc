/*
 * Describes one backup target: whether it runs, where it writes, and the settings block for that
 * destination. InsightsModule passes only the block that matches BackupDestination to the
 * exporter, and that block may be null if it was left unset.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Insights.Config.ConfigurationBackup
{
    [DataContract]
    public class ConfigurationBackupSettings
    {
        [DataMember(Order = 1, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = true, HelpText = "When set to No, saving configuration backup to vault is disabled.")]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Vault is the first enum member and so the default value, which means an unset field
        /// selects vault backup.
        /// </summary>
        [DataMember(Order = 2, Name = "BackupDestination")]
        [JsonConfEditor(Label = "Backup destination", IsRequired = false, DefaultValue = BackupDestination.Vault, HelpText = "Choose destination, where configuration backup will be stored to.")]
        public BackupDestination BackupDestination { get; set; }

        /// <summary>
        /// The editor hides this block when another destination is chosen, and it shows the NVS
        /// block below only for NamedValueStorage.
        /// </summary>
        [DataMember(Order = 3, Name = "VaultSettings")]
        [JsonConfEditor(Label = "Vault backup settings", IsRequired = false, Hidden = false, HideWhen = ".parent{ ._children{ .key == 'BackupDestination' && .value != 'Vault' }}", HelpText = "Vault settings.")]
        public VaultSettings? SaveToVault { get; set; }

        [DataMember(Order = 3, Name = "NvsSettings")]
        [JsonConfEditor(Label = "NVS backup settings", IsRequired = false, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'BackupDestination' && .value == 'NamedValueStorage' }}", HelpText = "Named value storage settings.")]
        public NvsSettings? SaveToNvs { get; set; }

        public ConfigurationBackupSettings()
        {
        }
    }
}
