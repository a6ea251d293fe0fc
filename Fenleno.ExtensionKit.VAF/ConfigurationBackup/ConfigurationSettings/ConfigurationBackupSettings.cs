/*
 * One backup destination entry as shown in the configuration editor: whether it is enabled, where
 * it goes, and the settings for either the vault or named value storage. ConfigurationBackup uses
 * SaveToVault for the Vault destination and SaveToNvs for NamedValueStorage, and skips entries
 * whose Enabled is false. The HideWhen and ShowWhen expressions tie each settings block's
 * visibility in the editor to the selected BackupDestination value.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.ConfigurationBackup.ConfigurationSettings
{
    /// <summary>
    /// The DataMember names are the keys under which values are stored, so renaming one changes
    /// where that setting is read from.
    /// </summary>
    [DataContract]
    public class ConfigurationBackupSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether configuration backups are enabled.
        /// </summary>
        [DataMember(Order = 1, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = true, HelpText = "When set to No, saving configuration backup to vault is disabled.")]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Gets or sets backup destination.
        /// </summary>
        [DataMember(Order = 2, Name = "BackupDestination")]
        [JsonConfEditor(Label = "Backup destination", IsRequired = false, DefaultValue = BackupDestination.Vault, HelpText = "Choose destination, where configuration backup will be stored to.")]
        public BackupDestination BackupDestination { get; set; }

        /// <summary>
        /// Gets or sets Vault Backup settings.
        /// </summary>
        [DataMember(Order = 3, Name = "VaultSettings")]
        [JsonConfEditor(
            Label = "Vault backup settings",
            IsRequired = false,
            Hidden = false,
            HideWhen = ".parent{ ._children{ .key == 'BackupDestination' && .value != 'Vault' }}",
            HelpText = "Vault settings.")]
        public VaultSettings SaveToVault { get; set; }

        /// <summary>
        /// Gets or sets NVS Backup settings.
        /// </summary>
        [DataMember(Order = 3, Name = "NvsSettings")]
        [JsonConfEditor(
            Label = "NVS backup settings",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'BackupDestination' && .value == 'NamedValueStorage' }}",
            HelpText = "Named value storage settings. Configuration values and metadata are saved as AdminConfiguration values in Fenleno.ExtensionKit.VAF.VaultApplication namespace.")]
        public NvsSettings SaveToNvs { get; set; }
    }
}
