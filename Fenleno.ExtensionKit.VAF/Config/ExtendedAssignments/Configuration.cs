/*
 * Top-level configuration of the extended-assignments module. It holds the vault structure for
 * completion objects, whether all or only selected assignments are handled, the filters used in
 * the selected case, and a business-critical flag. Several members are hidden and appear only
 * through ShowWhen conditions when the sibling ConfigurationMode value is Advanced. The filter
 * list also needs ApplyToAllOrSelectedAssignments set to Selected.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.ExtensionKit.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Config.ExtendedAssignments
{
    [DataContract]
    public class Configuration : EKModuleConfig<AdvancedModuleSettings>
    {
        /// <summary>
        /// All is the editor default; the filter list is shown only when Selected is chosen.
        /// </summary>
        public enum AssignmentsMode
        {
            All,
            Selected
        }

        /// <summary>
        /// Hidden from the editor and carries no DataMember attribute of its own in this class.
        /// </summary>
        [JsonConfEditor(Hidden = true)]
        public override AdvancedModuleSettings AdvancedSettings { get => this.advancedSettings; set => this.advancedSettings = value; }
        private AdvancedModuleSettings advancedSettings;

        /// <summary>
        /// Initialized to an empty VaultStructure, so the property is non-null on a newly
        /// constructed configuration.
        /// </summary>
        private VaultStructure vaultStructure = new VaultStructure();
        [OptionallyRequired]
        [DataMember(Order = 2, Name = "VaultStructure")]
        [JsonConfEditor(Label = "Vault Structure")]
        public VaultStructure VaultStructure { get => vaultStructure; set => vaultStructure = value; }

        /// <summary>
        /// The ShowWhen expression looks for a child of the parent node whose key is
        /// ConfigurationMode and whose value is Advanced.
        /// </summary>
        [DataMember(Order = 3, Name = "ApplyToAllOrSelectedAssignments")]
        [JsonConfEditor(Label = "Apply to all or selected assignments", IsRequired = false, DefaultValue = nameof(AssignmentsMode.All), Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public AssignmentsMode ModuleMode { get => moduleMode; set => moduleMode = value; }
        private AssignmentsMode moduleMode;

        /// <summary>
        /// Starts as an empty list. Both conditions in the nested ShowWhen must hold, Advanced mode
        /// and Selected, before the list appears.
        /// </summary>
        private IEnumerable<AssignmentFilter> assignmentFilter = new List<AssignmentFilter>();
        [DataMember(Order = 4, Name = "AssignmentsFilters")]
        [JsonConfEditor(IsRequired = false, Label = "Assignments filters", ChildName = "Assignment filter", Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'ConfigurationMode' && .value == 'Advanced') } && ._children{ (.key == 'ApplyToAllOrSelectedAssignments' && .value == 'Selected') } }")]
        public IEnumerable<AssignmentFilter> AssignmentFilter { get => assignmentFilter; set => assignmentFilter = value; }

        /// <summary>
        /// Order 10 leaves a gap after 4. With DefaultValue false, the flag is off until it is set
        /// in the editor.
        /// </summary>
        [DataMember(Order = 10, Name = "BusinessCritical")]
        [JsonConfEditor(DefaultValue = false, Label = "Business critical", HelpText = "If set to true, rule will be logged in SEQ.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual bool BusinessCritical { get => businessCritical; set => businessCritical = value; }
        private bool businessCritical;
    }
}
