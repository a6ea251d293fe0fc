/*
 * Supplies an abstract trigger-based module base that adds only the ITriggerBasedModuleUnsafe
 * interface to TriggerBasedModuleUnsafeOrTransactional. Derived modules therefore get
 * ExecuteRulesUnsafe, which runs each matched rule through ExecuteRule.
 */
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Extensions;
using MFilesAPI;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
    /// <summary>
    /// A derived module implements only ExecuteRule. Returning true makes the inherited
    /// ExecuteAndCommitLogic report a CommittedRuleVaultModifications for the rule, while false
    /// makes it return null.
    /// </summary>
    public abstract class TriggerBasedModuleUnsafe<C, G, R, A> : TriggerBasedModuleUnsafeOrTransactional<C, G, R, A>, ITriggerBasedModuleUnsafe where C : TriggerBasedModuleConfig<G, R, A>
                                                                                                                                              where G : RuleGroup<R>
                                                                                                                                              where R : TriggerBasedRule
                                                                                                                                              where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Forwards all arguments up the constructor chain to BaseModule unchanged.
        /// </summary>
        protected TriggerBasedModuleUnsafe(MFiles.VAF.IApplicationLicense license,
                                           C config,
                                           EnvironmentsConfiguration env,
                                           string vaultApplicationClassName,
                                           Vault permanentVault,
                                           TaskManager taskManager) : base(license,
                                                                           config,
                                                                           env,
                                                                           vaultApplicationClassName,
                                                                           permanentVault,
                                                                           taskManager)
        {
        }
    }
}
