/*
 * Defines the module's top-level settings as a trigger-based config built from versioning rule
 * groups, versioning rules and advanced module settings.
 */
#pragma warning disable S3442, IDE1006

using MFiles.VAF.AppTasks;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;


namespace Fenleno.ExtensionKit.Modules.Versioning.Config
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<VersioningRuleGroup, VersioningRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// Both accessors forward to the base property, so storage stays in the base class; the
        /// override only attaches data-member order 2 and the editor label.
        /// </summary>
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(
            Label = "Rule groups",
            IsRequired = false,
            ChildName = "Group"
            )]
        public override List<VersioningRuleGroup> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
    }
}
