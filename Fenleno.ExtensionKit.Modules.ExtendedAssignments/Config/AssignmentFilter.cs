/*
 * Describes one filter rule that pairs an assignment's settings with its source object's settings
 * and a completion identifier string. Configuration holds a list of these for when selected
 * assignments are targeted.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.ExtendedAssignments.Config
{
    [DataContract]
    public class AssignmentFilter
    {
        /// <summary>
        /// Initialized so that a newly constructed filter has non-null Assignment and Source
        /// objects.
        /// </summary>
        [DataMember( Order = 2, Name = "Assignment" )]
        [JsonConfEditor( Label = "Assignment", HelpText = "Assignment properties.", IsRequired = false, DefaultValue = null )]
        public AssignmentProperties Assignment { get; set; } = new AssignmentProperties();

        [DataMember( Order = 3, Name = "Source" )]
        [JsonConfEditor( Label = "Source", HelpText = "Source object (the one that caused assignment) properties.", IsRequired = false, DefaultValue = null )]
        public SourceProperties Source { get; set; } = new SourceProperties();

        [DataMember( Order = 4, Name = "AssignmentCompletionIdentifier" )]
        [JsonConfEditor( Label = "Assignment completion identifier", IsRequired = false )]
        public string AssignmentCompletionIdentifier { get; set; }
    }
}
