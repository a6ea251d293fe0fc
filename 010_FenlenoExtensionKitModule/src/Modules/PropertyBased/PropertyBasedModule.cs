// Newer property-based module base of part 010 (Modules/PropertyBased), missing from the first commit. Written by
// helper "props" from its callers: AutomaticPropertyModule (same folder), the modules of parts 001/004/013,
// IPropertyBasedModule, and VaultApplication (ExecuteInEventHandler, ExecuteRules, PopulateProperties,
// RecalculateOnDemand/RecalculatePeriodic task processors, dashboard commands "ExecuteRecalculateCommand").
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.ExtensionMethods;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.OperationExecution;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Module.Modules.PropertyBased
{
    using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;

    /// <summary>
    /// Base for modules whose rules calculate one property each. A rule runs on an object when it matches the
    /// object (enabled, property present, filters and stop conditions); changed values are saved in one check-out.
    /// </summary>
    public abstract class PropertyBasedModule<C, R, A> : BaseModule<C, A>, IPropertyBasedModule
        where C : PropertyBasedModuleConfig<R, A>
        where R : PropertyBasedRule
        where A : AdvancedModuleSettings, new()
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Calculates the new value of the rule's property on the object.
        /// </summary>
        protected abstract TypedValue CalculateRule(ObjVerEx obj, R rule);

        protected PropertyBasedModule(IApplicationLicense license, C config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager)
            : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
            Commands?.Add(CreateRecalculateCommand(config));
            Commands?.Add(StopRecalculateCommand(config));
        }

        public override void OnConfigUpdate(Vault vault, C oldConfig, C newConfig, EnvironmentsConfiguration env)
        {
            base.OnConfigUpdate(vault, oldConfig, newConfig, env);

            // The confirmation texts list the rules, so the commands follow the new configuration.
            Commands?.Clear();
            Commands?.Add(CreateRecalculateCommand(newConfig));
            Commands?.Add(StopRecalculateCommand(newConfig));
        }

        public override IEnumerable<ValidationFinding> Validate(C config)
        {
            var findings = base.Validate(config)?.ToList() ?? new List<ValidationFinding>();
            var names = new HashSet<string>();
            foreach (var rule in config?.Rules ?? new List<R>())
            {
                if (rule == null || string.IsNullOrEmpty(rule.Name)) continue;
                if (!names.Add(rule.Name))
                    findings.Add(new ValidationFinding(ValidationFindingType.Error, rule.Name, $"Rule name '{rule.Name}' is not unique in {Name} module."));
            }
            return findings;
        }

        #region Rule selection

        /// <summary>
        /// Rules recalculated by the daily task; none unless a module says otherwise.
        /// </summary>
        public virtual IEnumerable<PropertyBasedRule> GetRulesForPeriodicRecalculation() => Enumerable.Empty<PropertyBasedRule>();

        /// <summary>
        /// Rules recalculated by the dashboard command: enabled rules flagged "Recalculate".
        /// </summary>
        public virtual IEnumerable<PropertyBasedRule> GetRulesForOnDemandRecalculation() =>
            Config?.Rules?.Where(r => r != null && r.Enabled && r.RecalculateProperties).ToList() ?? new List<R>();

        /// <summary>
        /// Rules the orchestrator may run by alias: enabled rules that have an alias.
        /// </summary>
        public IEnumerable<PropertyBasedRule> GetOrchestratedRules() =>
            Enabled ? Config?.Rules?.Where(r => r != null && r.Enabled && !string.IsNullOrEmpty(r.Alias)).ToList() ?? new List<R>() : new List<R>();

        #endregion Rule selection

        #region Execution

        /// <summary>
        /// Event handler entry: runs the rules inside the current transaction; failures are logged, not thrown.
        /// </summary>
        public void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<R> rules, int currentUserID)
        {
            if (!Enabled || obj == null || rules == null) return;
            var list = rules.Where(r => r != null).ToList();
            if (!list.Any()) return;

            using (ScopeContext.PushProperty("ModuleName", Name))
            {
                try
                {
                    ExecuteRules(obj, currentUserID, list);
                }
                catch (Exception ex)
                {
                    _log.Warn(ex, "Error in {Module} module on source object {Obj}, version {ObjVer}.", Name, obj.TryGetObjIDString(), obj.TryGetObjVerString());
                }
            }
        }

        /// <summary>
        /// Before check-in dispatch of VaultApplication (VaultApplication.11): the configured rules run on the
        /// version being checked in, so the calculated values are saved with it.
        /// </summary>
        public virtual void BeforeCheckInEventHandler(EventHandlerEnvironment env)
        {
            if (env?.ObjVerEx == null) return;
            ExecuteInEventHandler(env.ObjVerEx, Config?.Rules, env.CurrentUserID);
        }

        /// <summary>
        /// Vault extension method entry ("{Key}Rule"): the input names the trigger object, the properties and the user.
        /// Returns "True" when properties were changed, "False" when not, empty when no rule applies.
        /// </summary>
        public string PopulateProperties(EventHandlerEnvironment env)
        {
            var input = string.IsNullOrEmpty(env?.Input) ? null : JsonConvert.DeserializeObject<Fenleno.ExtensionKit.Common.ExtensionMethods.AutomaticPropertyModuleExtMethodInput>(env.Input);
            if (input?.TriggerObject == null || input.Properties == null)
                return string.Empty;

            var rules = Config?.Rules?.Where(r => r?.Property != null && r.Property.IsIDAvailable && input.Properties.Contains(r.Property.ID)).ToList();
            if (rules == null || !rules.Any())
                return string.Empty;

            var obj = Fenleno.ExtensionKit.Common.ExtensionMethods.ObjectVersion.ToObjVerEx(input.TriggerObject, env.Vault);
            return ExecuteRules(obj, input.UserID, rules).ToString();
        }

        /// <summary>
        /// Calculates the matching rules on the object and saves the changed properties. Returns true when a
        /// property changed, false when none did or the module is not enabled.
        /// </summary>
        public bool ExecuteRules(ObjVerEx obj, int currentUserID = -1, IEnumerable<R> rules = null) =>
            Enabled && CalculateAndSaveProperties(obj, currentUserID, rules);

        protected bool CalculateAndSaveProperties(ObjVerEx obj, int currentUserID, IEnumerable<R> rules)
        {
            if (obj == null || rules == null) return false;

            var matching = rules.Where(r => r != null && r.Enabled && r.Matches(obj)).ToList();
            if (!matching.Any())
            {
                _log.Trace("Object {Obj}, version {ObjVer} does not match any rule.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                return false;
            }

            using (ScopeContext.PushProperty("Rules", matching.Select(r => r.Name).ToArray()))
            {
                var properties = CalculateProperties(obj, matching);
                if (!properties.Any())
                {
                    _log.Trace("Rules have not changed any properties on object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                    return false;
                }

                var checkedOut = obj.StartRequireCheckedOut();
                foreach (var prop in properties)
                    obj.SetProperty(prop);
                obj.SaveProperties();

                if (matching.Any(r => r.UpdateMetadataInFiles))
                    obj.Vault?.ObjectFileOperations?.UpdateMetadataInFile(obj.ObjVer, -1, false);

                if (currentUserID > 0)
                    obj.TrySetModifiedBy(currentUserID);
                obj.EndRequireCheckedOut(checkedOut, currentUserID);

                _log.Info("Updated properties {Props} on object {Obj}, version {ObjVer}.", properties.Select(p => p.PropertyDef).ToArray(), obj.TryGetObjIDString(), obj.TryGetObjVerString());
                return true;
            }
        }

        /// <summary>
        /// Runs one rule for the orchestrator on the vault search result (or the trigger object).
        /// </summary>
        public OperationResult OrchestrateRule(PropertyBasedRule rule, Vault permanentVault, ObjVerEx triggerObj, ObjVerEx vaultSearchResult, ExecutionContext executionContext)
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
                _log.Warn(ex, "Error orchestrating rule {Rule} on object {Obj}.", r.Name, target.TryGetObjIDString());
                return OperationResult.Failed;
            }
        }

        #endregion Execution

        #region Recalculation

        public void RecalculatePeriodic(Vault permanentVault) =>
            RecalculateRules(permanentVault, GetRulesForPeriodicRecalculation()?.OfType<R>(), null);

        public void RecalculateOnDemand(Vault permanentVault, Func<bool> cancelFunction = null) =>
            RecalculateRules(permanentVault, GetRulesForOnDemandRecalculation()?.OfType<R>(), cancelFunction);

        /// <summary>
        /// Finds the objects of the rules' searches and runs the rules on each; one failing object is logged and
        /// skipped. Cancellation is checked before each object.
        /// </summary>
        protected void RecalculateRules(Vault vault, IEnumerable<R> rules, Func<bool> cancelFunction)
        {
            if (!Enabled || vault == null || rules == null) return;
            var list = rules.Where(r => r != null).ToList();
            if (!list.Any()) return;

            using (ScopeContext.PushProperty("ModuleName", Name))
            {
                _log.Info("Recalculating rules: {Rules}", list.Select(r => r.Name).ToArray());
                foreach (var obj in GetObjectsForRecalculation(vault, list))
                {
                    if (cancelFunction != null && cancelFunction())
                    {
                        _log.Info("Recalculation of rules {Rules} canceled.", list.Select(r => r.Name).ToArray());
                        return;
                    }
                    try
                    {
                        Retry(obj.ObjID, () => ExecuteRules(obj, -1, list));
                    }
                    catch (Exception ex)
                    {
                        _log.Warn(ex, "Error recalculating rules for object {Obj}.", obj.TryGetObjIDString());
                    }
                }
            }
        }

        protected IEnumerable<ObjVerEx> GetObjectsForRecalculation(Vault vault, IEnumerable<R> rules)
        {
            var objects = new Dictionary<string, ObjVerEx>();
            foreach (var rule in rules)
            {
                try
                {
                    foreach (var search in rule.GetSearchConditions(vault) ?? Enumerable.Empty<MFSearchBuilder>())
                        foreach (var obj in search?.FindEx() ?? new List<ObjVerEx>())
                            if (obj != null && !objects.ContainsKey(obj.TryGetObjIDString()))
                                objects[obj.TryGetObjIDString()] = obj;
                }
                catch (Exception ex)
                {
                    _log.Warn(ex, "Error getting objects for recalculation of rule {Rule}. Rule will not be recalculated.", rule.Name);
                }
            }
            return objects.Values.ToList();
        }

        /// <summary>
        /// The changed values, calculated one rule after another on the object's properties in memory (a later rule
        /// sees the values of earlier ones); the object's properties are put back before returning.
        /// </summary>
        private List<PropertyValue> CalculateProperties(ObjVerEx obj, IEnumerable<R> rules)
        {
            var result = new List<PropertyValue>();
            var original = obj.Properties?.Clone();
            foreach (var rule in rules)
            {
                if (rule.Property == null || !rule.Property.IsIDAvailable) continue;
                var oldValue = obj.GetProperty(rule.Property)?.TypedValue;
                TypedValue newValue;
                try
                {
                    newValue = CalculateRule(obj, rule);
                }
                catch (Exception ex)
                {
                    _log.Warn(ex, "Error calculating value for property {PropID} on object {Obj}, version {ObjVer}.", rule.Property, obj.TryGetObjIDString(), obj.TryGetObjVerString());
                    continue;
                }
                if (oldValue == null && newValue == null) continue;
                if (oldValue != null && newValue != null && MFilesHelpers.Compare(oldValue, newValue) == 0) continue;

                var propValue = new PropertyValue { PropertyDef = rule.Property.ID, TypedValue = newValue };
                obj.SetProperty(propValue);
                result.Add(propValue);
            }
            if (original != null)
                obj.ResetObjectProperties(original);
            return result;
        }

        #endregion Recalculation

        #region Commands

        private CustomDomainCommand CreateRecalculateCommand(C config)
        {
            var rules = config?.Rules?.Where(r => r != null && r.Enabled && r.RecalculateProperties).ToList() ?? new List<R>();
            return new CustomDomainCommand
            {
                ID = "runOnce" + Key + "Cmd",
                DisplayName = "Recalculate properties",
                Blocking = false,
                ConfirmMessage = rules.Any()
                    ? "Are you sure? \nThe following rules will recalculate:\n" + string.Join("\n", rules.Select(r => r.Name))
                    : "No properties configured.",
                Execute = (c, o) =>
                {
                    c?.Vault?.ExtensionMethodOperations?.ExecuteVaultExtensionMethod("ExecuteRecalculateCommand", Name);
                    o?.RefreshDashboard();
                }
            };
        }

        private CustomDomainCommand StopRecalculateCommand(C config)
        {
            var rules = config?.Rules?.Where(r => r != null && r.Enabled).ToList() ?? new List<R>();
            return new CustomDomainCommand
            {
                ID = "StopRecalculate" + Key + "Cmd",
                DisplayName = "Stop recalculation",
                Blocking = false,
                ConfirmMessage = rules.Any()
                    ? "Are you sure? \nRecalculation of the following rules will be stopped, if executing: \n" + string.Join("\n", rules.Select(r => r.Name))
                    : "No enabled property rules configured.",
                Execute = (c, o) =>
                {
                    c?.Vault?.ExtensionMethodOperations?.ExecuteVaultExtensionMethod("StopRecalculateCommand", Name);
                    o?.RefreshDashboard();
                }
            };
        }

        #endregion Commands
    }
}
