/*
 * Groups the vault structure elements a completion is built from: an object type, a class, a
 * property definition and a nested set of property mappings. Every picker allows an empty value.
 * Members are serialized in order 1 to 4 under names that differ from the C# property names.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Assignments.Config
{
    [DataContract()]
    public class VaultStructure
    {

        [MFObjType(AllowEmpty = true)]
        [OptionallyRequired]

        [DataMember(Order = 1, Name = "AssignmentsCompletionObjectType")]
        [JsonConfEditor(IsRequired = false, Label = "Assignments completion object type")]
        public MFIdentifier AssignmentCompletionObjType { get => assignmentCompletionObjType; set => assignmentCompletionObjType = value; }

        /// <summary>
        /// The class picker has no ObjectType filter, so it lists classes without regard to the
        /// object type chosen above.
        /// </summary>
        [MFClass(AllowEmpty = true)]
        [OptionallyRequired]
        [DataMember(Order = 2, Name = "AssignmentsCompletionClass")]
        [JsonConfEditor(Label ="Assignments completion class",IsRequired =false)]
        public MFIdentifier AssignmentCompletionClass { get => assignmentCompletionClass; set => assignmentCompletionClass = value; }

        /// <summary>
        /// Neither marked OptionallyRequired nor filtered by data type, so any property definition
        /// can be chosen here.
        /// </summary>
        [MFPropertyDef(AllowEmpty = true)]

        [DataMember(Order = 3, Name = "AssignmentsCompletionProperty")]
        [JsonConfEditor(IsRequired = false,Label ="Assignments completion property")]
        public MFIdentifier AssignmentCompletionPropDef { get => assignmentCompletionPropDef; set => assignmentCompletionPropDef = value; }

        /// <summary>
        /// Serialized as AssignmentsCompletionClassProperties even though the C# property is named
        /// AssignmentCompletionProperties, and stored configuration uses the serialized name.
        /// </summary>
        [OptionallyRequired]

        [DataMember(Order = 4, Name = "AssignmentsCompletionClassProperties")]
        [JsonConfEditor(IsRequired = false,Label ="Assignments completion class properties")]
        public AssignmentCompletionProperties AssignmentCompletionProperties { get => assignmentCompletionClassProperties; set => assignmentCompletionClassProperties = value; }

        MFIdentifier assignmentCompletionObjType;
        MFIdentifier assignmentCompletionClass;
        MFIdentifier assignmentCompletionPropDef;
        /// <summary>
        /// Not initialized, unlike the nested groups in AssignmentFilter, so code that reads it
        /// must handle null when nothing was configured.
        /// </summary>
        AssignmentCompletionProperties assignmentCompletionClassProperties;
    }
}
