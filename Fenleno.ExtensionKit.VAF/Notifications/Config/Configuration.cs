/*
 * Binds the rule list of RuleBasedModuleConfig to the rule type R and publishes it as the
 * serialized, editor-visible "Rules" member, with the getter and setter only forwarding to the
 * base property.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Notifications.Config
{
    [DataContract]
    public class Configuration<R>:RuleBasedModuleConfig<R> where R:ObjectRule
    {
        /// <summary>
        /// List of configured notification rules.
        /// </summary>
        [DataMember(Order = 2, Name = "Rules")]
        [JsonConfEditor(ChildName = "NotificationRule", IsRequired = false, Label = "Rules")]
        public override IEnumerable<R> Rules
        {
            get
            {
                return base.Rules;
            }

            set
            {
                // The value is stored by the base class.
                base.Rules = value;
            }
        }
    }
}
