/*
 * Defines the module's top-level settings on top of the shared EKModuleConfig base. They cover the
 * vault structure used for completion objects, whether rules apply to all or selected assignments,
 * the list of assignment filters and a business critical flag. The mode and the filter list are
 * linked through editor ShowWhen expressions. As a result, the filters appear only in Advanced
 * configuration mode with Selected chosen.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.ExtendedAssignments.Config
{
    [DataContract]
    public class Configuration : EKModuleConfig<AdvancedModuleSettings>
    {
        private AdvancedModuleSettings _advancedSettings;

        public enum AssignmentsMode
        {
            All,
            Selected
        }

        /// <summary>
        /// Backed by a private field and hidden from the configuration editor.
        /// </summary>
        [JsonConfEditor( Hidden = true )]
        public override AdvancedModuleSettings AdvancedSettings { get => _advancedSettings; set => _advancedSettings = value; }

        [OptionallyRequired]
        [DataMember( Order = 2, Name = "VaultStructure" )]
        [JsonConfEditor( Label = "Vault Structure" )]
        public VaultStructure VaultStructure { get; set; } = new VaultStructure();

        /// <summary>
        /// The filter list's ShowWhen compares against the serialized key
        /// ApplyToAllOrSelectedAssignments and the enum text 'Selected'. Renaming this DataMember
        /// or the enum members would break that visibility rule.
        /// </summary>
        [DataMember( Order = 3, Name = "ApplyToAllOrSelectedAssignments" )]
        [JsonConfEditor( Label = "Apply to all or selected assignments", IsRequired = false, DefaultValue = "All", Hidden = true,
                          ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }" )]
        public AssignmentsMode ModuleMode { get; set; } = AssignmentsMode.All;

        [DataMember( Order = 4, Name = "AssignmentsFilters" )]
        [JsonConfEditor( IsRequired = false, Label = "Assignments filters", ChildName = "Assignment filter", Hidden = true,
                          ShowWhen = ".parent{ ._children{ (.key == 'ConfigurationMode' && .value == 'Advanced') } && ._children{ (.key == 'ApplyToAllOrSelectedAssignments' && .value == 'Selected') } }" )]
        public IEnumerable<AssignmentFilter> AssignmentFilter { get; set; } = new List<AssignmentFilter>();

        [DataMember( Order = 10, Name = "BusinessCritical" )]
        [JsonConfEditor( DefaultValue = false, Label = "Business critical", HelpText = "If set to true, rule will be logged in SEQ.", Hidden = true,
                          ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }" )]
        public virtual bool BusinessCritical { get; set; } = false;

    }
}
