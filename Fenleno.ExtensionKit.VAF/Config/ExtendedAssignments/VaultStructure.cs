/*
 * Names the vault metadata the extended-assignments module uses for completion objects: their
 * object type, their class, the property that refers to a completion, and the nested set of
 * completion class properties. The three MFIdentifier members allow empty values and are not
 * editor-required. The nested properties object starts as null because its field has no
 * initializer.
 */
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Config.ExtendedAssignments
{
    [DataContract]
    public class VaultStructure
    {
        private MFIdentifier assignmentCompletionObjType;

        /// <summary>
        /// Object type picker. OptionallyRequired marks the type, the class and the nested
        /// properties, but not the property definition.
        /// </summary>
        [MFObjType(AllowEmpty = true)]
        [OptionallyRequired]
        [DataMember(Order = 1, Name = "AssignmentsCompletionObjectType")]
        [JsonConfEditor(IsRequired = false, Label = "Assignments completion object type")]
        public MFIdentifier AssignmentCompletionObjType { get => assignmentCompletionObjType; set => assignmentCompletionObjType = value; }

        private MFIdentifier assignmentCompletionClass;

        [MFClass(AllowEmpty = true)]
        [OptionallyRequired]
        [DataMember(Order = 2, Name = "AssignmentsCompletionClass")]
        [JsonConfEditor(Label = "Assignments completion class", IsRequired = false)]
        public MFIdentifier AssignmentCompletionClass { get => assignmentCompletionClass; set => assignmentCompletionClass = value; }

        /// <summary>
        /// No data type filter, so any property definition can be picked here.
        /// </summary>
        private MFIdentifier assignmentCompletionPropDef;

        [MFPropertyDef(AllowEmpty = true)]
        [DataMember(Order = 3, Name = "AssignmentsCompletionProperty")]
        [JsonConfEditor(IsRequired = false, Label = "Assignments completion property")]
        public MFIdentifier AssignmentCompletionPropDef { get => assignmentCompletionPropDef; set => assignmentCompletionPropDef = value; }

        /// <summary>
        /// Unlike VaultStructure in the module configuration, this field has no initializer and
        /// stays null until it is set or deserialized.
        /// </summary>
        private AssignmentCompletionProperties assignmentCompletionProperties;

        [OptionallyRequired]
        [DataMember(Order = 4, Name = "AssignmentsCompletionClassProperties")]
        [JsonConfEditor(IsRequired = false, Label = "Assignments completion class properties")]
        public AssignmentCompletionProperties AssignmentCompletionProperties { get => assignmentCompletionProperties; set => assignmentCompletionProperties = value; }
    }
}
