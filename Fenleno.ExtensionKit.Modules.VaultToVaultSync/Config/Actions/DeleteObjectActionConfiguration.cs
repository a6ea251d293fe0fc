/*
 * Describes a delete action that finds target-vault objects by type, class, property conditions
 * and status-field conditions. Every selector is optional in the editor. The mapping, file and
 * read-mapping members of the action base are overridden and excluded from serialization, so a
 * stored delete action holds only these four lookup fields.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Actions
{
    [System.Runtime.Serialization.DataContract]
    public class DeleteObjectActionConfiguration : VaultToVaultActionConfiguration
    {
        [System.Runtime.Serialization.DataMember(Order = 1, Name = "ObjType")]
        [JsonConfEditor(Label = "Object type", HelpText = "Type of object(s) to delete.", IsRequired = false)]
        public override TargetVaultStructureItem ObjType { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 2, Name = "ObjClass")]
        [JsonConfEditor(Label = "Object class", HelpText = "Class of object(s) to delete.", IsRequired = false)]
        public override TargetVaultStructureItem ObjClass { get; set; }

        /// <summary>
        /// ChildName labels each list entry in the editor. Orders 3 and 4 keep the conditions after
        /// type and class in the serialized form.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 3, Name = "PropertyConditions")]
        [JsonConfEditor(Label = "Property conditions", HelpText = "Property conditions used to find object(s) to delete.", IsRequired = false, ChildName = "Property condition")]
        public override IEnumerable<TargetVaultPropertyCondition> PropertyConditions { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 4, Name = "StatusFieldConditions")]
        [JsonConfEditor(Label = "Status field conditions", HelpText = "Status filed conditions used to find object(s) to delete.", IsRequired = false, ChildName = "Status field condition")]
        public override IEnumerable<TargetVaultStatusFieldCondition> StatusFieldConditions { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        public override IEnumerable<PropertyMapping> PropertyMappings { get; set; }

        /// <summary>
        /// Excluded from the data contract and with no backing field, so IncludeFiles reads false
        /// on a delete action unless code sets it.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public override bool IncludeFiles { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        public override IEnumerable<ReadPropertyMapping> ReadPropertyMappings { get; set; }
    }
}
