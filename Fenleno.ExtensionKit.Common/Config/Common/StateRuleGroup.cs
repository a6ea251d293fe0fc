/*
 * Generic configuration group that holds a list of state-based rules of type R, serialized as
 * Rules with order 2 beside Group's members.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    public class StateRuleGroup<R> : Group where R : StateBasedRule
    {
        [DataMember(Order = 2, Name = "Rules")]
        [JsonConfEditor(IsRequired = false, ChildName = "Rule", Label = "Rules")]
        public virtual List<R> Rules { get; set; } = new List<R>();
    }
}
