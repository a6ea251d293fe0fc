/*
 * Defines the saved settings for the macro-property module: a set of expression parsers and groups
 * of macro property rules, both shown in the configuration editor. ExpressionParsers starts as a
 * new ParsersConfig, so it is not null before any configuration is loaded. RuleGroups has no
 * initial value and stays null until a value is set.
 */
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using static Fenleno.ExtensionKit.VAF.Config.MacroProperties.AdvancedModuleSettings;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.MacroProperties
{
    [DataContract]
    public class Configuration : PropertyBasedModuleConfig<MacroPropertyRule, AdvancedModuleSettings>
    {
        ParsersConfig expressionParsers = new ParsersConfig();

        [DataMember(Name = "ExpressionParsers", Order = 10)]
        [JsonConfEditor(Label = "Expression parsers", HelpText = "Expression parsers that are being used.")]
        public ParsersConfig ExpressionParsers { get => expressionParsers; set => expressionParsers = value; }

        /// <summary>
        /// The RuleGroups override reads and writes only this field and never touches the base
        /// class storage.
        /// </summary>
        IEnumerable<PropertyGroup<MacroPropertyRule>> _ruleGroups;

        [DataMember(Order = 11, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override IEnumerable<PropertyGroup<MacroPropertyRule>> RuleGroups { get => _ruleGroups; set => _ruleGroups = value; }
    }
}
