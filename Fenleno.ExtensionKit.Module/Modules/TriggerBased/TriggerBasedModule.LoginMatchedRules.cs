/*
 * Selects which configured rules of this module apply to one object in one vault, given the
 * caller's list of rule names and match types. The object's latest version is loaded, and
 * configured rules are kept when they are enabled, bound to this vault's login and named in the
 * list. Each kept rule is paired with a trigger reference and with every match that GetRuleMatches
 * yields. The Hybrid and UnsafeOrTransactional modules call GetMatchedRules and run their rule
 * logic on each resulting tuple.
 */
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Extensions;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
    public abstract partial class TriggerBasedModule<C, G, R, A> : BaseModule<C, A>, ITriggerBasedModule where C : TriggerBasedModuleConfig<G, R, A>
                                                                                                         where G : RuleGroup<R>
                                                                                                         where R : TriggerBasedRule
                                                                                                         where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Passes every argument unchanged to BaseModule.
        /// </summary>
        protected TriggerBasedModule(IApplicationLicense license,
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

        /// <summary>
        /// Returns null when the module is disabled or any argument is null. Otherwise it returns a
        /// lazily evaluated sequence of (trigger object, trigger reference, rule, match type)
        /// tuples, which the callers here turn into a list with ToList.
        /// </summary>
        protected IEnumerable<(ObjVerEx, ObjVerEx, R Rule, TriggerMatchType)> GetMatchedRules(ObjID obj, Vault vault, IEnumerable<(string RuleName, TriggerMatchType MatchType)> rules)
        {
            // Key, name and requested rules are logging scope properties for everything logged
            // inside, popped when the using blocks end.
            using (var loggingProperties = ScopeContext.PushProperty("ModuleKey", Key))
            using (var loggingScopeProperties = ScopeContext.PushProperty("ModuleName", Name))
            using (var loggingScopePropertiesRules = ScopeContext.PushProperty("Rules", rules))
            {
                // Null, not an empty sequence, tells callers that nothing was evaluated.
                if (!Enabled || obj == null || vault == null || rules == null)
                {
                    return null;
                }

                // True lets the latest version be returned even while the object is checked out.
                var triggerObj = new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(obj, true));

                using (var operations = Logger.StartEventOperations(triggerObj, vault, GetType()))
                {
                    // A rule qualifies when it is enabled, its login GUID or its login ID as text
                    // equals the vault GUID, and its name is requested. A rule without
                    // VaultLoginInformation compares as null and drops out. Two configured rules
                    // sharing a requested name both qualify.
                    var vaultLoginRules = Config.RuleGroups
                                                .SelectMany(x => x.Rules.Where(y => y.Enabled)
                                                                        .Where(y => y.VaultLoginInformation?.VaultAccountLogin.GetGUID() == vault.GetGUID() ||
                                                                                    y.VaultLoginInformation?.VaultAccountLogin.ID.ToString() == vault.GetGUID())
                                                )
                                                .Where(y => y != null && rules.Select(x => x.RuleName).Contains(y.Name));

                    // For example, if rule "A" qualifies and GetRuleMatches yields two match
                    // types, two tuples result, sharing triggerObj and the reference. A rule whose
                    // CalculateTriggerReference gives null yields no tuple.
                    return from r in vaultLoginRules
                           let triggerReference = CalculateTriggerReference(r, triggerObj)
                           where triggerReference != null
                           from m in GetRuleMatches(rules, r, triggerObj, vault, operations)
                           select
                             (
                               triggerObj,
                               triggerReference,
                               r,
                               m
                             );
                }
            }
        }
    }
}
