/*
 * Module configuration that ties the shared file-based module config to XML processing rules and
 * advanced settings, and shows the rule groups in the configuration editor.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.XmlProcessing.Config
{
    public class Configuration : FileBasedModuleConfig<XmlProcessingRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// Serialized second under the name "RuleGroups"; it is optional, so it may be null.
        /// </summary>
        [ DataMember (Order = 2, Name = "RuleGroups")]
        [ JsonConfEditor (Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        public override List <FileRuleGroup <XmlProcessingRule>>? RuleGroups { get; set; }
    }
}
