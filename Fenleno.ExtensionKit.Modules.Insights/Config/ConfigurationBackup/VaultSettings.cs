/*
 * Settings for storing each backup as a vault object: the object type and class it is created
 * with, an optional user property, and the retention that Cleanup applies.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Insights.Config.ConfigurationBackup
{
    [DataContract]
    public class VaultSettings
    {
        [DataMember(Order = 1, Name = "ObjType")]
        [MFObjType(AllowEmpty = true)]
        [JsonConfEditor(Label = "Object Type")]
        public virtual MFIdentifier ObjType { get; set; } = null;

        /// <summary>
        /// Save and Cleanup both do nothing unless ObjType and Class are set. Cleanup searches by
        /// Class alone, not by ObjType.
        /// </summary>
        [DataMember(Order = 2, Name = "Class")]
        [MFSubstructureReference(FilterReferencePath = ".parent._children{.key == 'ObjType' }")]
        [MFClass(AllowEmpty = true)]
        [JsonConfEditor(Label = "Class")]
        public MFIdentifier Class { get; set; } = null;

        /// <summary>
        /// This property is filled with the backing-up user's ID, using the data type of this
        /// property definition.
        /// </summary>
        [DataMember(Order = 3, Name = "MFUser")]
        [MFPropertyDef(ObjectType = MFBuiltInValueList.MFBuiltInValueListUsers, AllowEmpty = true)]
        [JsonConfEditor(Label = "M-Files user", HelpText = "Property to set the user who made the last configuration change.")]
        public MFIdentifier MFUser { get; set; } = null;

        [DataMember(Order = 4, Name = "BackupFileRetention")]
        [JsonConfIntegerEditor(DefaultValue = 30, Min = 0, Label = "Backup files retention", HelpText = "The maximum age, in days, to keep the backup files. Set the value to zero (0) to not remove files based on age.")]
        public int BackupFileRetention { get; set; } = 30;
    }
}
