using Serilog;
using MFilesAPI;
using MFiles.VAF.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.ExtensionMethods;
using Fenleno.ExtensionKit.Common.OperationExecution;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Module.Modules.PropertyBased
{
    public abstract partial class PropertyBasedModule<C, R, A>
    {
        /// <summary>
        /// Rules recalculated by the dashboard command: enabled rules flagged "Recalculate".
        /// </summary>
        public IEnumerable<PropertyBasedRule> GetRulesForOnDemandRecalculation() =>
            Config?.Rules?.Where(r => r != null && r.Enabled && r.RecalculateProperties).ToList() ?? new List<R>();

        /// <summary>
        /// Rules the orchestrator may run by alias: enabled rules that have an alias.
        /// </summary>
        public IEnumerable<PropertyBasedRule> GetOrchestratedRules() =>
            Enabled ? Config?.Rules?.Where(r => r != null && r.Enabled && !string.IsNullOrEmpty(r.Alias)).ToList() ?? new List<R>() : new List<R>();

        /// <summary>
        /// Before check-in dispatch of VaultApplication: the configured rules run on the version being checked in.
        /// </summary>
        public virtual void BeforeCheckInEventHandler(EventHandlerEnvironment env)
        {
            if (env?.ObjVerEx == null) return;
            ExecuteInEventHandler(env.ObjVerEx, Config?.Rules, env.CurrentUserID);
        }

        /// <summary>
        /// Vault extension method entry ("{Key}Rule"): the input names the trigger object, the properties and the user.
        /// Returns "True" when properties were changed, "False" when not or the module is not enabled, empty when no rule applies.
        /// </summary>
        public string PopulateProperties(EventHandlerEnvironment env)
        {
            var input = string.IsNullOrEmpty(env?.Input) ? null : JsonConvert.DeserializeObject<AutomaticPropertyModuleExtMethodInput>(env.Input);
            if (input?.TriggerObject == null || input.Properties == null)
                return string.Empty;

            var rules = Config?.Rules?.Where(r => r?.Property != null && r.Property.IsIDAvailable && input.Properties.Contains(r.Property.ID)).ToList();
            if (rules == null || !rules.Any())
                return string.Empty;

            return ExecuteRules(Fenleno.ExtensionKit.Common.ExtensionMethods.ObjectVersion.ToObjVerEx(input.TriggerObject, env.Vault), input.UserID, rules).ToString();
        }

        /// <summary>
        /// Calculates the matching rules on the object and saves the changed properties. Returns true when a
        /// property changed, false when none did or the module is not enabled.
        /// </summary>
        public bool ExecuteRules(ObjVerEx obj, int currentUserID = -1, IEnumerable<R> rules = null) =>
            Enabled && CalculateAndSaveProperties(obj, currentUserID, rules);

        /// <summary>
        /// Runs one rule for the orchestrator on the vault search result (or the trigger object).
        /// </summary>
        public OperationResult OrchestrateRule(PropertyBasedRule rule, Vault permanentVault, ObjVerEx triggerObj, ObjVerEx vaultSearchResult, Fenleno.ExtensionKit.Common.ExecutionContext executionContext)
        {
            var target = vaultSearchResult ?? triggerObj;
            if (!Enabled || !(rule is R r) || target == null)
                return OperationResult.NotRun;
            try
            {
                return ExecuteRules(target, -1, new[] { r }) ? OperationResult.Succeeded : OperationResult.Skipped;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error orchestrating rule {Rule} on object {Obj}.", r.Name, target.TryGetObjIDString());
                return OperationResult.Failed;
            }
        }
    }
}
