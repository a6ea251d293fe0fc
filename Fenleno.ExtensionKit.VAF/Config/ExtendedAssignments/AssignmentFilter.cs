/*
 * Pairs assignment-side settings with source-object settings and a completion identifier string,
 * forming one entry of the module's filter list.
 */
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.ExtendedAssignments
{
    [DataContract]
    public class AssignmentFilter
    {
        /// <summary>
        /// The field initializers give a newly constructed filter non-null Assignment and Source
        /// objects. A null value assigned through the setter still replaces them.
        /// </summary>
        private AssignmentProperties assignment = new AssignmentProperties();

        /// <summary>
        /// Ordering starts at 2, so no member of this class uses Order 1.
        /// </summary>
        [DataMember(Order = 2)]
        [JsonConfEditor(Label = "Assignment", HelpText = "Assignment properties.", IsRequired = false, DefaultValue = null)]
        public AssignmentProperties Assignment { get => assignment; set => assignment = value; }

        private SourceProperties source = new SourceProperties();

        [DataMember(Order = 3)]
        [JsonConfEditor(Label = "Source", HelpText = "Source object (the one that caused assignment) properties.", IsRequired = false, DefaultValue = null)]
        public SourceProperties Source { get => source; set => source = value; }

        /// <summary>
        /// Plain string rather than an MFIdentifier, so it is typed in by hand instead of being
        /// picked from vault metadata.
        /// </summary>
        private string assignmentCompletionIdentifier;

        [DataMember(Order = 4, Name = "AssignmentCompletionIdentifier")]
        [JsonConfEditor(Label = "Assignment completion identifier", IsRequired = false)]
        public string AssignmentCompletionIdentifier
        {
            get => assignmentCompletionIdentifier; set => assignmentCompletionIdentifier = value;
        }
    }
}
