/*
 * Describes an update action that finds target-vault objects by type, class and conditions and
 * writes mapped properties to them. When no object matches, it can create one. FileUpdateBehavior
 * governs files on objects that are updated, while IncludeFiles applies only when an object is
 * created and is hidden in the editor when creation is off. ReadPropertyMappings is the only base
 * member excluded from serialization.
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
    public class UpdateObjectActionConfiguration : VaultToVaultActionConfiguration
    {
        /// <summary>
        /// Both flags start at true, matching the editor defaults. A newly constructed update
        /// action therefore creates missing objects and copies files into them.
        /// </summary>
        private bool includeFilesOnCreate = true;
        private bool createIfDoesNotExist = true;

        [System.Runtime.Serialization.DataMember(Order = 1, Name = "ObjType")]
        [JsonConfEditor(Label = "Object type", HelpText = "Type of object to update.", IsRequired = false)]
        public override TargetVaultStructureItem ObjType { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 2, Name = "ObjClass")]
        [JsonConfEditor(Label = "Object class", HelpText = "Class of object to update.", IsRequired = false)]
        public override TargetVaultStructureItem ObjClass { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 3, Name = "PropertyConditions")]
        [JsonConfEditor(Label = "Property conditions", HelpText = "Property conditions used to find object(s) to update.", IsRequired = false, ChildName = "Property condition")]
        public override IEnumerable<TargetVaultPropertyCondition> PropertyConditions { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 4, Name = "StatusFieldConditions")]
        [JsonConfEditor(Label = "Status field conditions", HelpText = "Status filed conditions used to find object(s) to update.", IsRequired = false, ChildName = "Status field condition")]
        public override IEnumerable<TargetVaultStatusFieldCondition> StatusFieldConditions { get; set; }

        /// <summary>
        /// The only member marked required in the editor; the lookup fields before it are optional.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 5, Name = "PropertyMappings")]
        [JsonConfEditor(Label = "Property mappings", HelpText = "Object properties to update.", IsRequired = true)]
        public override IEnumerable<PropertyMapping> PropertyMappings { get; set; }

        /// <summary>
        /// Files move from the source object to the target here, the reverse of the read action.
        /// The default DoNotUpdate leaves target files untouched.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 6, Name = "FileUpdateBehavior")]
        [JsonConfEditor(Label = "File update behavior", HelpText = "File update behavior. \n - DoNotUpdate: Does not modify target object files.\n " +
            " - Append: Appends all files from source object to target object that is being updated. If any existing file on target has the same filename " +
            "as any of the source files, it will be replaced.\n  - Replace: Replaces all files on target object with files from source object.\n ", IsRequired = false, DefaultValue = FileUpdateBehavior.DoNotUpdate)]
        public FileUpdateBehavior FileUpdateBehavior { get; set; }

        /// <summary>
        /// Turns on creating the object when the lookup finds nothing. The HideWhen expression on
        /// IncludeFiles reads this member by its serialized key, so changing Name here stops that
        /// rule from matching.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 7, Name = "CreateIfDoesNotExist")]
        [JsonConfEditor(DefaultValue = true, Label = "Create object if it doesn't exist", HelpText = "Create object if it doesn't exist.", IsRequired = false)]
        public bool CreateIfDoesNotExist
        {
            get => createIfDoesNotExist;
            set
            {
                createIfDoesNotExist = value;
            }
        }

        /// <summary>
        /// Serialized as IncludeFiles but labelled for creation only, and backed by
        /// includeFilesOnCreate. HideWhen scans the parent's child entries and hides the field when
        /// CreateIfDoesNotExist is false. Hidden = false keeps it visible otherwise.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 8, Name = "IncludeFiles")]
        [JsonConfEditor(DefaultValue = true, Hidden = false, HideWhen = ".parent._children{.key == 'CreateIfDoesNotExist' && .value == false }", Label = "Include files on create", HelpText = "Include object files when creating new object.", IsRequired = false)]
        public override bool IncludeFiles
        {
            get => includeFilesOnCreate;
            set
            {
                includeFilesOnCreate = value;
            }
        }

        [System.Runtime.Serialization.IgnoreDataMember]
        public override IEnumerable<ReadPropertyMapping> ReadPropertyMappings { get; set; }
    }
}
