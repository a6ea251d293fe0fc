/*
 * Module configuration root. It binds the shared property-based module settings to auto-numbering
 * rules and advanced settings. It also serializes the rules as a list of named groups under the
 * key RuleGroups.
 */
namespace Fenleno.ExtensionKit.Modules.AutoNumberingProperties.Config
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using MFiles.VAF.Configuration;
    using Fenleno.ExtensionKit.Common.Config.Common;
    using Fenleno.ExtensionKit.Module.Config;

    [DataContract]
    public class Configuration : PropertyBasedModuleConfig<AutoNumberingPropertyRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// No initializer is given, so RuleGroups is null until it is deserialized or assigned.
        /// </summary>
        private List<PropertyGroup<AutoNumberingPropertyRule>> _ruleGroups;

        [DataMember(Order = 11, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override List<PropertyGroup<AutoNumberingPropertyRule>> RuleGroups
        {
            get => _ruleGroups;
            set => _ruleGroups = value;
        }
    }
}
