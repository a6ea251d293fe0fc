/*
 * Picks out the orchestrated modules for an orchestrator base class from the modules the vault
 * application has registered. Every module that is itself an OrchestratorModule is left out. The
 * rest are grouped by whether they implement the trigger-based, property-based or file-based
 * module interface. Static helpers turn those modules, or one chosen module's orchestrated rules,
 * into key/name pairs. No state is kept: each call queries VaultApplication.GetModules() again,
 * and a null module list gives an empty result.
 */
using MFiles.VAF;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.V25;
using Fenleno.ExtensionKit.Common.V25.Utils;
using IEKModule = Fenleno.ExtensionKit.Module.Modules.IEKModule;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Module.Modules.FileBased;
using Fenleno.ExtensionKit.Module.Modules.PropertyBased;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Module.Utils;
using Fenleno.ExtensionKit.Module.Utils.Factory;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;
using Fenleno.ExtensionKit.Modules.Orchestrator;
using Fenleno.ExtensionKit.Modules.Orchestrator.Config;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync;
using Fenleno.ExtensionKit.VAF.Constants;
using Fenleno.ExtensionKit.VAF.Orchestrator.Configuration;
using static System.Net.Mime.MediaTypeNames;

namespace Fenleno.ExtensionKit.VAF.Orchestrator
{
    /// <summary>
    /// The generic argument ties the base orchestrator to this assembly's OrchestratedRule
    /// configuration type.
    /// </summary>
    public class OrchestratorModule : OrchestratorModuleBase<Fenleno.ExtensionKit.VAF.Orchestrator.Configuration.OrchestratedRule>
    {
        /// <summary>
        /// Passes every argument unchanged to the base; all setup happens there.
        /// </summary>
        public OrchestratorModule
        (
            IApplicationLicense license,
            Fenleno.ExtensionKit.Modules.Orchestrator.Config.Configuration<Fenleno.ExtensionKit.VAF.Orchestrator.Configuration.OrchestratedRule> config,
            EnvironmentsConfiguration env, string vaultApplicationClassName,
            Vault permanentVault,
            MFiles.VAF.AppTasks.TaskManager taskManager
        ) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
        }

        /// <summary>
        /// Takes only the first property-based, non-orchestrator module whose Key equals moduleKey,
        /// using case-sensitive ordinal string equality, and returns its rules as alias/name pairs.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetPropertyBasedOrchestratedModuleRules(string moduleKey)
        {
            IPropertyBasedModule module =
                VaultApplication.GetModules()
                ?.FirstOrDefault(m => m is IPropertyBasedModule && !(m is OrchestratorModule) && m?.Key == moduleKey) as IPropertyBasedModule;

            // A missing module, or one with a blank key or name, gives an empty list rather than
            // null, so callers can always enumerate the result.
            if (module is null ||
                string.IsNullOrWhiteSpace(module.Key) ||
                string.IsNullOrWhiteSpace(module.Name))
            {
                return new List<KeyValuePair<string, string>>();
            }

            return RulesAsKeyValuePairs(module.GetOrchestratedRules());
        }

        /// <summary>
        /// Same lookup as the property-based variant, but it matches on the trigger-based
        /// interface.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetTriggerBasedOrchestratedModuleRules(string moduleKey)
        {
            ITriggerBasedModule module =
                VaultApplication.GetModules()
                ?.FirstOrDefault(m => m is ITriggerBasedModule && !(m is OrchestratorModule) && m?.Key == moduleKey) as ITriggerBasedModule;

            if (module is null ||
                string.IsNullOrWhiteSpace(module.Key) ||
                string.IsNullOrWhiteSpace(module.Name))
            {
                return new List<KeyValuePair<string, string>>();
            }

            return RulesAsKeyValuePairs(module.GetOrchestratedRules());
        }

        /// <summary>
        /// Same lookup again, but it matches on the file-based interface.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetFileBasedOrchestratedModuleRules(string moduleKey)
        {
            IFileBasedModule module =
                VaultApplication.GetModules()
                ?.FirstOrDefault(m => m is IFileBasedModule && !(m is OrchestratorModule) && m?.Key == moduleKey) as IFileBasedModule;

            if (module is null ||
                string.IsNullOrWhiteSpace(module.Key) ||
                string.IsNullOrWhiteSpace(module.Name))
            {
                return new List<KeyValuePair<string, string>>();
            }

            return RulesAsKeyValuePairs(module.GetOrchestratedRules());
        }

        /// <summary>
        /// This is a lazy iterator, so the rule sequence is only read when the caller enumerates
        /// the result. A null sequence counts as empty, and null rules or rules with a blank alias
        /// are skipped.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> RulesAsKeyValuePairs(IEnumerable<Rule> orchestratedRules)
        {
            foreach (var rule in orchestratedRules ?? new List<Rule>())
            {
                if (string.IsNullOrWhiteSpace(rule?.Alias))
                {
                    continue;
                }
                // The name falls back to the alias. For example, alias "r1" with a blank name
                // yields ("r1", "r1").
                var ruleName = string.IsNullOrWhiteSpace(rule.Name) ? rule.Alias : rule.Name;
                yield return new KeyValuePair<string, string>(rule.Alias, ruleName);
            }
        }

        /// <summary>
        /// This is an iterator, so the three GetModules queries run only on first enumeration.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetOrchestratedModuleNames()
        {
            var orchestratedModules = new List<IEKModule>();

            // Trigger-based modules come first, then property-based, then file-based. A module
            // implementing several of these interfaces is added once per interface, so its key can
            // appear more than once.
            orchestratedModules.AddRange(
                VaultApplication.GetModules()?.Where(m => m is ITriggerBasedModule && !(m is OrchestratorModule)).ToList() ??
                new List<IEKModule>());

            orchestratedModules.AddRange(
                VaultApplication.GetModules()?.Where(m => m is IPropertyBasedModule && !(m is OrchestratorModule)).ToList() ??
                new List<IEKModule>());

            orchestratedModules.AddRange(
                VaultApplication.GetModules()?.Where(m => m is IFileBasedModule && !(m is OrchestratorModule)).ToList() ??
                new List<IEKModule>());

            // Modules with a blank key or name are skipped silently and produce no pair.
            foreach (var module in orchestratedModules)
            {
                if (module is null ||
                    string.IsNullOrWhiteSpace(module.Key) ||
                    string.IsNullOrWhiteSpace(module.Name))
                {
                    continue;
                }
                yield return new KeyValuePair<string, string>(module.Key, module.Name);
            }
        }

        /// <summary>
        /// The Cast cannot throw because Where has already kept only ITriggerBasedModule instances.
        /// The query is deferred, so filtering happens when the base enumerates it.
        /// </summary>
        protected override IEnumerable<ITriggerBasedModule> GetTriggerBasedOrchestratedModules()
        {
            return VaultApplication
                .GetModules()
                ?.Where(m => m is ITriggerBasedModule && !(m is OrchestratorModule))
                .Cast<ITriggerBasedModule>() ?? new List<ITriggerBasedModule>();
        }

        /// <summary>
        /// Same filter-then-cast pattern as above, applied to property-based modules.
        /// </summary>
        protected override IEnumerable<IPropertyBasedModule> GetPropertyBasedOrchestratedModules()
        {
            return VaultApplication
                .GetModules()
                ?.Where(m => m is IPropertyBasedModule && !(m is OrchestratorModule))
                .Cast<IPropertyBasedModule>() ?? new List<IPropertyBasedModule>();
        }

        /// <summary>
        /// Same filter-then-cast pattern as above, applied to file-based modules.
        /// </summary>
        protected override IEnumerable<IFileBasedModule> GetFileBasedOrchestratedModules()
        {
            return VaultApplication
                .GetModules()
                ?.Where(m => m is IFileBasedModule && !(m is OrchestratorModule))
                .Cast<IFileBasedModule>() ?? new List<IFileBasedModule>();
        }
    }
}
