/*
 * Ties the generic trigger-based module configuration to versioning rules and advanced settings,
 * re-declaring rule groups only to attach serialization order, name and editor labels while the
 * value stays stored in the base class.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using MFiles.VAF.Common;
using MFiles.VAF.Configuration;

using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common;

namespace Fenleno.ExtensionKit.VAF.Config.Versioning
{
    /// <summary>
    /// Marks the class for data contract serialization, so the DataMember settings on the override
    /// below are used when the configuration is read or written.
    /// </summary>
    [DataContract]
    public class Configuration
      : TriggerBasedModuleConfig<VersioningRule, AdvancedModuleSettings>
    {
        #region RULEGROUPS DECLARATION

        /// <inheritdoc />
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(
            Label = "Rule groups",
            IsRequired = false,
            ChildName = "Group")]
        public override IEnumerable<RuleGroup<VersioningRule>> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }

        #endregion RULEGROUPS DECLARATION
    }
}
