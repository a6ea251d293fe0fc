/*
 * Extends rule-based modules with a list of trigger-based rules that run on a schedule.
 */
using System.Collections.Generic;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
    public interface ITriggerBasedRuleModule : IRuleBasedModule, IEKModule
    {
        IEnumerable<TriggerBasedRule> GetScheduledRules();
    }
}
