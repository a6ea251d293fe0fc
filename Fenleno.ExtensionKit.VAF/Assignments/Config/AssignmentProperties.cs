/*
 * Holds the part of a filter rule that identifies an assignment: its class and the lookup property
 * that points back to the object that caused it.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Assignments.Config
{
    [DataContract()]
    public class AssignmentProperties
    {
      
        /// <summary>
        /// The class picker only lists classes of the built-in Assignment object type, and this
        /// setting is required and may not be empty.
        /// </summary>
        [DataMember(Order = 1)]

        [MFClass(ObjectType = MFBuiltInObjectType.MFBuiltInObjectTypeAssignment, AllowEmpty = false, Required = true)]
        [JsonConfEditor(HelpText = "Assignment class this filter rule applies to.")]
        public MFIdentifier Class { get => assignmentClass; set => assignmentClass = value; }

        /// <summary>
        /// Unlike the completion settings, this lookup reference may not be left empty.
        /// </summary>
        [DataMember(Order = 2, Name = "SourceObjectProperty")]
        [MFPropertyDef(Datatypes = new MFDataType[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup }, AllowEmpty = false)]
        [JsonConfEditor(Label="Source object property",HelpText="Reference to original object that caused assigment.")]
        public MFIdentifier SourcePropDef { get => sourcePropDef; set => sourcePropDef = value; }

        MFIdentifier assignmentClass;
        MFIdentifier sourcePropDef;
    }
}
