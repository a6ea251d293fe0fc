using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.ConfigurationBackup.ConfigurationSettings
{
    /// <summary>
    /// Only used by VaultBackupExporter; ObjType and Class must both be set for backups and
    /// cleanup.
    /// </summary>
    [DataContract]
    public class VaultSettings
    {
        /// <summary>
        /// Gets or sets and object type to use when storing to vault.
        /// </summary>
        [DataMember(Order = 1, Name = "ObjType")]
        [MFObjType(AllowEmpty = true)]
        [JsonConfEditor(Label = "Object Type")]
        public virtual MFIdentifier ObjType { get; set; }

        /// <summary>
        /// Gets or sets class to use when storing to vault.
        /// </summary>
        [DataMember(Order = 2, Name = "Class")]
        [MFClass(AllowEmpty = true)]
        [MFSubstructureReference(FilterReferencePath = ".parent._children{.key == 'ObjType' }")]
        [JsonConfEditor(Label = "Class")]
        public MFIdentifier Class { get; set; }

        /// <summary>
        /// Gets or sets and M-Files user to use when storing to vault.
        /// </summary>
        [DataMember(Order = 3, Name = "MFUser")]
        [MFPropertyDef(AllowEmpty = true, ObjectType = MFBuiltInValueList.MFBuiltInValueListUsers)]
        [JsonConfEditor(Label = "M-Files user", HelpText = "Property to set the user who made the last configuration change.")]
        public MFIdentifier MFUser { get; set; }

        /// <summary>
        /// Gets or sets backup file retention.
        /// </summary>
        [DataMember(Order = 4, Name = "BackupFileRetention")]
        [JsonConfIntegerEditor(DefaultValue = 30, Min = 0, Label = "Backup files retention", HelpText = "The maximum age, in days, to keep the backup files. Set the value to zero (0) to not remove files based on age.")]
        public int BackupFileRetention { get; set; } = 30;
    }
}
