/*
 * Configuration for the calculated properties module: a rule-based module config holding
 * CalculatedPropertyRule items, overriding Rules only to give it its serialized name, order and
 * editor child label.
 */
using System.Collections.Generic;
using Fenleno.VAF.Helpers;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.CalculatedProperties.Config
{
    [DataContract]
    public class Configuration : RuleBasedModuleConfig<CalculatedPropertyRule>
    {
        [DataMember(Order = 2, Name = "Rules")]
        [JsonConfEditor(IsRequired = false, ChildName = "Property calculation rule")]
        public override IEnumerable<CalculatedPropertyRule> Rules { get => base.Rules; set => base.Rules = value; }
    }
}
