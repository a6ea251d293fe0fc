/*
 * Root settings for the assignments module, extending the shared module configuration with vault
 * structure choices and an optional list of assignment filter rules. The editor shows the mode
 * switch only in advanced configuration mode. It shows the filter list only when the mode is also
 * set to Selected.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Config;

namespace Fenleno.ExtensionKit.VAF.Assignments.Config
{
    [DataContractAttribute]
    public class Configuration : EKModuleConfig
    {
        /// <summary>
        /// All is the first member and so the enum's default value, which matches the editor's
        /// default of "All" for a field that has never been set.
        /// </summary>
        public enum AssignmentsMode
        {
            All,
            Selected
        }

        VaultStructure vaultStructure = new VaultStructure();

        [OptionallyRequired]
        [DataMember(Order = 2, Name ="VaultStructure")]
        [JsonConfEditor(Label ="Vault Structure")]
        public VaultStructure VaultStructure { get => vaultStructure; set => vaultStructure = value; }


        AssignmentsMode clientMode;



        /// <summary>
        /// Hidden until the sibling key ConfigurationMode has the value Advanced; the expression
        /// searches .parent._children, so that key must sit at the same level as this one.
        /// </summary>
        [DataMember(Order = 3, Name = "ApplyToAllOrSelectedAssignments")]
        [JsonConfEditor(Label ="Apply to all or selected assignments",IsRequired=false, DefaultValue="All",Hidden=true,ShowWhen= ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public AssignmentsMode ModuleMode
        {
            get { return this.clientMode; }
            set { this.clientMode = value; }
        }

        /// <summary>
        /// Starts as an empty list, so a configuration created in code has no filters instead of a
        /// null collection.
        /// </summary>
        IEnumerable<AssignmentFilter> assignmentFilter = new List<AssignmentFilter>();

        /// <summary>
        /// Shown only when both conditions hold: ConfigurationMode is Advanced and
        /// ApplyToAllOrSelectedAssignments, the serialized name of ModuleMode, is Selected.
        /// </summary>
        [DataMember(Order = 4, Name = "AssignmentsFilters")]
        [JsonConfEditor(IsRequired = false,Label ="Assignments filters",Hidden=true,ShowWhen= ".parent{ ._children{ (.key == 'ConfigurationMode' && .value == 'Advanced') } && ._children{ (.key == 'ApplyToAllOrSelectedAssignments' && .value == 'Selected') } }")]
        public IEnumerable<AssignmentFilter> AssignmentFilter { get => assignmentFilter; set => assignmentFilter = value; }
    }
}
