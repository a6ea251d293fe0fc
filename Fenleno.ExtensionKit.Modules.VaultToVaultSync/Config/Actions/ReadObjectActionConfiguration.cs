/*
 * Describes a read action that finds objects in the target vault by type, class and conditions and
 * reads selected properties back. It also chooses how the target's files affect the source object.
 * It fills the base's ReadPropertyMappings rather than PropertyMappings, which is excluded from
 * serialization. IncludeFiles is also kept out of the contract but keeps a backing value.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Actions
{
    [System.Runtime.Serialization.DataContract]
    public class ReadObjectActionConfiguration : VaultToVaultActionConfiguration
    {
        /// <summary>
        /// Starts at true. Since IncludeFiles is ignored by serialization, this value changes only
        /// when code sets the property.
        /// </summary>
        private bool includeFiles = true;

        [System.Runtime.Serialization.DataMember(Order = 1, Name = "ObjType")]
        [JsonConfEditor(Label = "Object type", HelpText = "Type of object to read.", IsRequired = false)]
        public override TargetVaultStructureItem ObjType { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 2, Name = "ObjClass")]
        [JsonConfEditor(Label = "Object class", HelpText = "Class of object to read.", IsRequired = false)]
        public override TargetVaultStructureItem ObjClass { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 3, Name = "PropertyConditions")]
        [JsonConfEditor(Label = "Property conditions", HelpText = "Property conditions used to find object(s) to read.", IsRequired = false, ChildName = "Property condition")]
        public override IEnumerable<TargetVaultPropertyCondition> PropertyConditions { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 4, Name = "StatusFieldConditions")]
        [JsonConfEditor(Label = "Status field conditions", HelpText = "Status filed conditions used to find object(s) to read.", IsRequired = false, ChildName = "Status field condition")]
        public override IEnumerable<TargetVaultStatusFieldCondition> StatusFieldConditions { get; set; }

        /// <summary>
        /// Serialized under the key PropertyMappings although the property is ReadPropertyMappings,
        /// so read, create and update actions share that key. Here it holds ReadPropertyMapping
        /// items. Changing Name here would leave existing stored read mappings unread.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 5, Name = "PropertyMappings")]
        [JsonConfEditor(Label = "Property mappings", HelpText = "Object properties to read.", IsRequired = true)]
        public override IEnumerable<ReadPropertyMapping> ReadPropertyMappings { get; set; }

        /// <summary>
        /// Per the help text, files flow from the target object onto the source object, the
        /// opposite direction to the update action. The editor default is DoNotUpdate.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 6, Name = "FileUpdateBehavior")]
        [JsonConfEditor(Label = "File update behavior", HelpText = "File update behavior. \n - DoNotUpdate: Does not modify source object files.\n " +
            " - Append: Appends all files from target object to source object that is being updated. If any existing file on target has the same filename " +
            "as any of the source files, it will be replaced.\n  - Replace: Replaces all files on source object with files from target object.\n ", IsRequired = false, DefaultValue = FileUpdateBehavior.DoNotUpdate)]
        public FileUpdateBehavior FileUpdateBehavior { get; set; }

        /// <summary>
        /// Neither serialized nor edited but still backed by a field, so code reading the base
        /// property sees true on a read action.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public override bool IncludeFiles
        {
            get => includeFiles;
            set
            {
                includeFiles = value;
            }
        }

        [System.Runtime.Serialization.IgnoreDataMember]
        public override IEnumerable<PropertyMapping> PropertyMappings { get; set; }
    }
}
