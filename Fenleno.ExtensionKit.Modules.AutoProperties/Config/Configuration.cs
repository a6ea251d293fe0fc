/*
 * Declares the module's root configuration: a set of expression parsers and a list of rule groups,
 * stored under fixed data member names on top of what the generic property-based base
 * configuration supplies. Inside this namespace, AdvancedModuleSettings resolves to the module's
 * own derived settings class, not the common one.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using MFiles.VAF.Configuration;
using Fenleno.VAF.Helpers.Common.Extensions;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Config
{
    [DataContract]
    public class Configuration : PropertyBasedModuleConfig<AutoPropertyRule, AdvancedModuleSettings>
    {
        private ParsersConfig _parsersConfig = new ParsersConfig();
        /// <summary>
        /// RuleGroups returns null until a list is assigned. Unlike the parsers, this field gets no
        /// initial value.
        /// </summary>
        private List<PropertyGroup<AutoPropertyRule>> _propertyGroups;


        [DataMember(Order = 10, Name = "ExpressionParsers")]
        [JsonConfEditor(Label = "Expression parsers",
            HelpText = "Expression parsers that are being used.")]
        public ParsersConfig ExpressionParsers
        {
            get => _parsersConfig;
            set => _parsersConfig = value;
        }


        [DataMember(Order = 11, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName="Group")]
        public override List<PropertyGroup<AutoPropertyRule>> RuleGroups
        {
            get => _propertyGroups;
            set => _propertyGroups = value;
        }
    }
}
