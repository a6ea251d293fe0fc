/*
 * Module configuration for the Excel writer: groups of ExcelWriterRule entries plus advanced
 * module settings, built on the shared file-based module configuration.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.Config
{
    [DataContract]
    public class Configuration : FileBasedModuleConfig<ExcelWriterRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// Overridden to attach the serialized name and editor label; the editor does not require
        /// any groups.
        /// </summary>
        [DataMember(Order = 1, Name = "RuleGroups")]
        [JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        public override List<FileRuleGroup<ExcelWriterRule>> RuleGroups { get; set; }
    }
}
