using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Modules
{
    /// <summary>
    /// Base configuration, buy only for rule based modules
    /// </summary>
    /// <typeparam name="R">Rule type</typeparam>
    /// <typeparam name="A">System settings type</typeparam>
    public class RuleBasedModuleConfig<R, A> : EKModuleConfig<A>
        where R : Fenleno.ExtensionKit.Common.Config.Common.Rules.Rule
        where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Collection of rules to be used in module
        /// </summary>
        [DataMember]
        public virtual IEnumerable<R> Rules { get; set; } = new List<R>();
    }
}
