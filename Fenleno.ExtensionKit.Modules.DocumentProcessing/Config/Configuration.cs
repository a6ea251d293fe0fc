/*
 * Root configuration of the document processing module, binding the generic state-based module
 * configuration to DocumentProcessingRule and AdvancedModuleSettings.
 */
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    [DataContract]
    public class Configuration : StateBasedModuleConfig<DocumentProcessingRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// Overridden to attach the "RuleGroups" serialized name and editor labels; defaults to
        /// null when the section is absent.
        /// </summary>
        [DataMember(Order = 1, Name = "RuleGroups")]
        [JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        public override List<StateRuleGroup<DocumentProcessingRule>> RuleGroups { get; set; } = null;
    }
}
