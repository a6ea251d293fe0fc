/*
 * Describes a create action for the target vault, for both the configuration editor and data
 * contract serialization. It holds the object type, class, property mappings, whether files are
 * copied and an optional source property. The base's condition lists and read mappings are
 * overridden and excluded from serialization, so a stored create action holds only these five
 * members.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Actions
{
    [System.Runtime.Serialization.DataContract]
    public class CreateObjectActionConfiguration : VaultToVaultActionConfiguration
    {
        /// <summary>
        /// Backing field starts at true, so a newly constructed create action copies files. This
        /// matches the editor DefaultValue on IncludeFiles.
        /// </summary>
        private bool includeFiles = true;

        /// <summary>
        /// ObjType, ObjClass and PropertyMappings are the members marked required in the editor
        /// here. The matching lookup fields of the update, read and delete actions are optional.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 1, Name = "ObjType")]
        [JsonConfEditor(Label = "Object type", HelpText = "Type of object to create.", IsRequired = true)]
        public override TargetVaultStructureItem ObjType { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 2, Name = "ObjClass")]
        [JsonConfEditor(Label = "Object class", HelpText = "Class of object to create.", IsRequired = true)]
        public override TargetVaultStructureItem ObjClass { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 3, Name = "PropertyMappings")]
        [JsonConfEditor(Label = "Property mappings", HelpText = "Properties of object to create.", IsRequired = true)]
        public override IEnumerable<PropertyMapping> PropertyMappings { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 4, Name = "IncludeFiles")]
        [JsonConfEditor(DefaultValue = true, Label = "Include files", HelpText = "Include object files.", IsRequired = false)]
        public override bool IncludeFiles
        {
            get => includeFiles;
            set
            {
                includeFiles = value;
            }
        }

        /// <summary>
        /// Optional property definition on the source object, which AllowEmpty lets the editor
        /// leave unset. The help text says it receives the created object's ID.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 5, Name = "PropertyOnSource")]
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(Label = "Source property", HelpText = "Set source property to store created object ID.", IsRequired = false)]
        public MFIdentifier PropertyOnSource { get; set; }

        /// <summary>
        /// Ignored by serialization, as are the two members below, so these base members stay out
        /// of a stored create action.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public override IEnumerable<TargetVaultPropertyCondition> PropertyConditions { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        public override IEnumerable<TargetVaultStatusFieldCondition> StatusFieldConditions { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        public override IEnumerable<ReadPropertyMapping> ReadPropertyMappings { get; set; }
    }
}
