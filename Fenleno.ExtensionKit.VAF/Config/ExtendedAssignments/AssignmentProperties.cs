/*
 * Identifies which assignment class a filter applies to, and which lookup property on that
 * assignment points back to the source object.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.ExtendedAssignments
{
    [DataContract]
    public class AssignmentProperties
    {
        /// <summary>
        /// Class picker restricted to the built-in assignment object type, marked required, with no
        /// empty value allowed.
        /// </summary>
        private MFIdentifier @class;
        [DataMember(Order = 1)]
        [MFClass(ObjectType = MFBuiltInObjectType.MFBuiltInObjectTypeAssignment,
            AllowEmpty = false,
            Required = true)]
        [JsonConfEditor(HelpText = "Assignment class this filter rule applies to.")]
        public MFIdentifier Class { get => @class; set => @class = value; }

        /// <summary>
        /// Must be a lookup or multi-select lookup and cannot be empty, unlike the optional
        /// property definitions elsewhere in this module.
        /// </summary>
        private MFIdentifier sourcePropDef;
        [DataMember(Order = 2, Name = "SourceObjectProperty")]
        [MFPropertyDef(
            Datatypes = new[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup },
            AllowEmpty = false)]
        [JsonConfEditor(Label = "Source object property", HelpText = "Reference to original object that caused assignment.")]
        public MFIdentifier SourcePropDef { get => sourcePropDef; set => sourcePropDef = value; }
    }
}
