/*
 * Holds the object-creator module's list of creation rules; the inherited Rules property is
 * re-declared only to give it a stored key, an order and editor settings.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using Fenleno.ExtensionKit.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.ObjectCreator.Config
{
    [DataContract]
    public class Configuration : RuleBasedModuleConfig<CreateObjectRule>
    {
        [DataMember(Order = 2, Name = "Rules")]
        [JsonConfEditor(IsRequired = false, ChildName = "Rule")]
        public override IEnumerable<CreateObjectRule> Rules { get => base.Rules; set => base.Rules = value; }
    }
}
