/*
 * Groups the vault elements used for completion objects: their object type, their class, a
 * property definition and the nested block that maps completion data to properties. Each
 * identifier allows empty values, so the section can be saved partly filled.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;

namespace Fenleno.ExtensionKit.Modules.ExtendedAssignments.Config
{
    [DataContract]
    public class VaultStructure
    {
        [MFObjType( AllowEmpty = true )]
        [OptionallyRequired]
        [DataMember( Order = 1, Name = "AssignmentsCompletionObjectType" )]
        [JsonConfEditor( IsRequired = false, Label = "Assignments completion object type" )]
        public MFIdentifier AssignmentCompletionObjType { get; set; }

        [MFClass( AllowEmpty = true )]
        [OptionallyRequired]
        [DataMember( Order = 2, Name = "AssignmentsCompletionClass" )]
        [JsonConfEditor( Label = "Assignments completion class", IsRequired = false )]
        public MFIdentifier AssignmentCompletionClass { get; set; }

        /// <summary>
        /// No data type restriction is set, unlike most property selections in this module.
        /// </summary>
        [MFPropertyDef( AllowEmpty = true )]
        [DataMember( Order = 3, Name = "AssignmentsCompletionProperty" )]
        [JsonConfEditor( IsRequired = false, Label = "Assignments completion property" )]
        public MFIdentifier AssignmentCompletionPropDef { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until it is set or deserialized. Code that reads
        /// its members must handle that case.
        /// </summary>
        [OptionallyRequired]
        [DataMember( Order = 4, Name = "AssignmentsCompletionClassProperties" )]
        [JsonConfEditor( IsRequired = false, Label = "Assignments completion class properties" )]
        public AssignmentCompletionProperties AssignmentCompletionProperties { get; set; }
    }
}
