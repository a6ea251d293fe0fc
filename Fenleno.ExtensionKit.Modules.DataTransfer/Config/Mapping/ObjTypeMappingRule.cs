/*
 * Pairs a source object type and class, each named by a MappingSource, with a target M-Files
 * object type and class, plus the property mappings for matching objects. Import keeps a list of
 * these rules, and the editor hides that list when ImportType is Files. The class-level NameMember
 * makes the editor label each rule by its target object type. The target class picker is filtered
 * through FilterReferencePath to the classes of the chosen TargetObjType, so the type should be
 * set first.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.DataTransfer.Mapping;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Mapping
{
    [DataContract]
    [JsonConfEditor(NameMember = "TargetObjType")]
    public class ObjTypeMappingRule
    {
        /// <summary>
        /// There is no initializer, so the KeepOnlyMappedProperties default is given only to the
        /// editor and a newly constructed rule holds the enum's zero value.
        /// </summary>
        [DataMember(Order = 0, Name = "MappingBehavior")]
        [JsonConfEditor(
            Label = "Mapping behavior",
            HelpText = "Controls mapping behavior.",
            IsRequired = false,
            DefaultValue = MappingBehavior.KeepOnlyMappedProperties)]
        public MappingBehavior MappingBehavior { get; set; }

        [DataMember(Order = 1, Name = "SourceObjectType")]
        [JsonConfEditor(Label = "Source object type",
           HelpText = "Source object type.",
           IsRequired = true)]
        public MappingSource SourceObjectType { get; set; }

        [DataMember(Order = 2, Name = "TargetObjType")]
        [MFObjType(AllowEmpty = false)]
        [JsonConfEditor(Label = "Target object type",
            HelpText = "Target object type.",
            IsRequired = true)]
        public MFIdentifier TargetObjType { get; set; }

        [DataMember(Order = 3, Name = "SourceObjClass")]
        [JsonConfEditor(Label = "Source object class",
           HelpText = "Source object class.",
           IsRequired = true)]
        public MappingSource SourceObjClass { get; set; }

        [DataMember(Order = 4, Name = "TargetObjClass")]
        [MFClass(AllowEmpty = false)]
        [MFSubstructureReference(Label = "Target object class",
           HelpText = "Target object class.",
           IsRequired = true,
           FilterReferencePath = ".parent._children{.key == 'TargetObjType' }")]
        public MFIdentifier TargetObjClass { get; set; }

        /// <summary>
        /// Optional and without an initializer, so it may be null as well as empty.
        /// </summary>
        [DataMember(Order = 5, Name = "Properties")]
        [JsonConfEditor(Label = "Properties",
           HelpText = "Target object properties.",
           IsRequired = false)]
        public IEnumerable<PropertyMapping> Properties { get; set; }
    }
}
