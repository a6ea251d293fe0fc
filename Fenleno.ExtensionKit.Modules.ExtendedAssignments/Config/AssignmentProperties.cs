/*
 * Holds the assignment side of a filter rule: which assignment class the rule targets, and which
 * property on the assignment refers back to the source object.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.ExtendedAssignments.Config
{
    [DataContract]
    public class AssignmentProperties
    {
        /// <summary>
        /// Only classes of the built-in assignment object type are offered, and an empty value is
        /// rejected.
        /// </summary>
        [DataMember( Order = 1, Name = "Class" )]
        [MFClass( AllowEmpty = false, Required = true, ObjectType = MFBuiltInObjectType.MFBuiltInObjectTypeAssignment )]
        [JsonConfEditor( HelpText = "Assignment class this filter rule applies to.")]
        public MFIdentifier Class { get; set; }

        /// <summary>
        /// Serialized as SourceObjectProperty rather than the C# name, and limited to lookup types
        /// with no empty value allowed.
        /// </summary>
        [DataMember( Order = 2, Name = "SourceObjectProperty" )]
        [MFPropertyDef( Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeLookup, MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup }, AllowEmpty = false )]
        [JsonConfEditor( Label = "Source object property", HelpText = "Reference to original object that caused assignment.")]
        public MFIdentifier SourcePropDef { get; set; }
    }
}
