/*
 * Describes one rule for selecting assignments: the assignment class and source reference it
 * matches, the property on the source object that receives the completion reference, and a
 * free-text completion identifier. The two nested groups are created together with the filter,
 * while the identifier starts null.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Config;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.Assignments.Config
{
    [DataContract]

    public class AssignmentFilter
    {

        [DataMember(Order = 2)]
        [JsonConfEditor(Label="Assignment",HelpText="Assignment properties.",IsRequired=false, DefaultValue=null)]
        public AssignmentProperties Assignment { get => assignment; set => assignment = value; }
        [DataMember(Order = 3)]
        [JsonConfEditor(Label="Source",HelpText="Source object (the one thaat caused assignment) properties.",IsRequired=false, DefaultValue=null)]
        public SourceProperties Source { get => source; set => source = value; }
        /// <summary>
        /// A plain string rather than an MFIdentifier, so the editor shows a free-text field here
        /// instead of a vault structure picker.
        /// </summary>
        [DataMember(Order = 4, Name = "AssignmentCompletionIdentifier")]
        [JsonConfEditor(Label="Assignment completion identifier",IsRequired=false)]
        public string AssignmentCompletionIdentifier { get => assignmentCompletionIdentifier; set => assignmentCompletionIdentifier = value; }

        AssignmentProperties assignment = new AssignmentProperties();
        SourceProperties source = new SourceProperties();
        string assignmentCompletionIdentifier;
    }
}
