/*
 * Supplies an abstract trigger-based module base that adds nothing to
 * TriggerBasedModuleUnsafeOrTransactional except the ITriggerBasedModuleFullTransactional
 * interface, so rule execution comes entirely from that parent.
 */
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFilesAPI;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
    /// <summary>
    /// Derived modules must still implement ExecuteRule. ExecuteRulesUnsafe and the
    /// ExecuteAndCommitLogic override are inherited unchanged, so a true result from ExecuteRule
    /// becomes a CommittedRuleVaultModifications for the rule.
    /// </summary>
    public abstract class TriggerBasedModuleFullTransactional<C, G, R, A> : TriggerBasedModuleUnsafeOrTransactional<C, G, R, A>, ITriggerBasedModuleFullTransactional where C : TriggerBasedModuleConfig<G, R, A>
                                                                                                                                                                where G : RuleGroup<R>
                                                                                                                                                                where R : TriggerBasedRule
                                                                                                                                                                where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Only forwards its arguments up the constructor chain, which ends in BaseModule.
        /// </summary>
        protected TriggerBasedModuleFullTransactional(IApplicationLicense license,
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
