/*
 * Binds the property builder's configuration to its rule type, so the editor shows groups of
 * AutoPropertyBuilderRule under "Rule groups", with each child labelled "Group".
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.PropertyBuilder.Config
{
    [DataContract]
    public class Configuration : PropertyBasedModuleConfig<AutoPropertyBuilderRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// The editor does not require this, so the list can be absent.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(RuleGroups))]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override List<PropertyGroup<AutoPropertyBuilderRule>> RuleGroups { get; set; }
    }
}
