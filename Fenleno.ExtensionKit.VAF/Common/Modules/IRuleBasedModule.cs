/*
 * Rule-driven modules: they list run-once rules and run one rule against a vault on demand, with
 * an optional per-rule cancel check.
 */
using MFilesAPI;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
    public interface IRuleBasedModule : IEKModule
    {
        IEnumerable<Rule> GetRunOnceRules();
        void ExecuteRuleOnDemand(Rule rule, Vault vault, Func<Rule, bool> cancelFunction = null);
    }
}
