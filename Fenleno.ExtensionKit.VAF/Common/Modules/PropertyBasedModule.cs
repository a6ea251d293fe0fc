/*
 * Provides an abstract base for modules that compute property values from configured rules and
 * write only the changed values back to vault objects. An event handler calls the public Execute,
 * which runs ExecuteRules directly. A bulk run goes through RecalculateProperties: it collects
 * objects from each rule's search conditions, then sends every object through Retry and the
 * non-transactional Execute, which hands the work to a vault extension method. ExecuteRules keeps
 * the rules that match the object, gets new values from the subclass's CalculateProperty, and
 * saves them inside a check-out. Dashboard commands for starting and stopping recalculation are
 * built in the constructor and rebuilt whenever the configuration changes.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using Newtonsoft.Json;
using Serilog;
using Serilog.Context;
using Serilog.Events;
using SerilogTimings;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Common.Exceptions;
using Fenleno.ExtensionKit.VAF.Common.ExtMethods;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
    /// <summary>
    /// C is the module configuration holding rules of type R, and A is the advanced settings type,
    /// which must have a parameterless constructor.
    /// </summary>
    public abstract class PropertyBasedModule<C, R, A> : BaseModule<C, A>, IPropertyBasedModule
    where C : PropertyBasedModuleConfig<R, A>
    where R : PropertyBasedRule
    where A : AdvancedModuleSettings, new()
    {
        #region Abstract
        /// <summary>
        /// Implemented by each module to produce a rule's value for one object; any exception it
        /// throws is caught by TryCalculateProperty, so only that rule is skipped for that object.
        /// </summary>
        protected abstract TypedValue CalculateProperty(ObjVerEx obj, R rule);

        /// <summary>
        /// Provides rules, which properties will be recalculated periodically. This function is used by scheduler.
        /// </summary>
        /// <returns>List of rules. They must be <see cref="PropertyBasedRule"/>.</returns>
        protected abstract IEnumerable<PropertyBasedRule> PropertiesForPeriodicRecalculation();
        #endregion Abstract

        #region Methods
        /// <summary>
        /// Both dashboard commands are built from the configuration read through
        /// GetConfigFromAppConfig, and nothing is added when Commands is null.
        /// </summary>
        protected PropertyBasedModule(MFiles.VAF.IApplicationLicense license, Fenleno.ExtensionKit.VAF.Config.Configuration config) : base (license, config)
        {
            if (Commands != null)
            {
                Commands.Add(CreateRecalculateCommand(GetConfigFromAppConfig(config)));
            }
            if (Commands != null)
            {
                Commands.Add(StopRecalculateCommand(GetConfigFromAppConfig(config)));
            }
        }
        /// <summary>
        /// The confirm messages list rule names from the configuration they were built with, so the
        /// commands are cleared and rebuilt from newConfig; RefreshDomainCommand is added back
        /// first because Clear removes it too.
        /// </summary>
        public override void OnConfigUpdate(Vault vault, C oldConfig, C newConfig)
        {
            base.OnConfigUpdate(vault, oldConfig, newConfig);

            if (Commands != null) {Commands.Clear();}
            if (Commands != null) {Commands.Add(RefreshDomainCommand);}
            if (Commands != null) {Commands.Add(CreateRecalculateCommand(newConfig));}
            if (Commands != null) {Commands.Add(StopRecalculateCommand(newConfig));}

        }
        /// <summary>
        /// Calculates the new value of a property based on a rule. 
        /// </summary>
        /// <param name="obj">Object to calculate the property for.</param>
        /// <param name="rule">Property rule.</param>
        /// <param name="value">Output new value of property as an <see cref="TypedValue"/>. It will be null if exception was thrown.</param>
        /// <returns>True if a new value for the property was calculated without exception. If false, a result contains the reason why the value wasn't calculated.</returns>
        protected bool TryCalculateProperty(ObjVerEx obj, R rule, out TypedValue value)
        {
            // On failure the out value is null and the method returns false, so a caller can tell
            // a failed calculation apart from a calculated null.
            try
            {
                value = CalculateProperty(obj, rule);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error calculating value for property {PropID} on object {Obj}.", rule?.Property, obj?.UniqueObjectID());
                value = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Recalculates properties on objects based on the properties calculated configured for periodic recalculation.
        /// </summary>
        /// <param name="vault">Vault to update objects in.</param>
        public void RecalculatePeriodic(Vault vault)
        {
            // The scheduler's rules come typed as PropertyBasedRule, and the cast with as gives
            // null for any rule that is not an R; later steps skip those nulls, and no cancel
            // function is passed, so this run cannot be stopped.
            RecalculateProperties(vault, PropertiesForPeriodicRecalculation()?.Select(pr => pr as R));
        }

        /// <summary>
        /// Recalculates properties on objects based on the properties calculated.
        /// </summary>
        /// <param name="vault">Vault to update objects in.</param>
        public void RecalculateProperties(Vault vault, Func<bool> cancelFunction = null)
        {
            // Only enabled rules with the RecalculateProperties flag are used; a missing config or
            // rule list becomes an empty list, and the overload then returns at once.
            RecalculateProperties(vault, this.Config?.Rules?.Where(r => r != null && r.Enabled && r.RecalculateProperties).ToList() ?? new List<R>(), cancelFunction);
        }

        /// <summary>
        /// Recalculates properties.
        /// </summary>
        /// <param name="vault">Vault to update objects in.</param>
        /// <param name="rules">Rules for property recalculation.</param>
        public void RecalculateProperties(Vault vault, IEnumerable<R> rules, Func<bool> cancelFunction = null)
        {
            // A disabled module, a null vault or an empty rule set returns before any logging or
            // searching.
            if (!Enabled || vault == null || rules == null) { return; }
            List<R> propertyRules = rules.ToList();
            if (!propertyRules.Any()) { return; }

            using (LogContext.PushProperty("ModuleName", Name))
            using (var operation = Operation.At(LogEventLevel.Debug).Begin("Property recalculation"))
            {
                // A rule's log label is its Name, or its property identifier as text when the name
                // is blank; the HashSet merges rules that share a label, so the log shows each
                // label once.
                string rulePropToString(R p) => !string.IsNullOrWhiteSpace(p?.Name) ? p.Name : p?.Property?.ToString();
                HashSet<string> rulesStr = new HashSet<string>(propertyRules.Select(rulePropToString).ToList());
                Log.Information("Recalculating rules: {Rules}", rulesStr);

                Log.Verbose("Getting objects for rules recalculation.");
                // Objects from all rules are merged and each object then gets the whole rule list
                // once; ExecuteRules decides later which of those rules match it.
                List<ObjVerEx> objs = GetObjectsForRecalculation(vault, propertyRules)?.ToList() ?? new List<ObjVerEx>();
                Log.Verbose("Recalculating rules in {ObjCount} objects.", objs.Count);

                foreach (ObjVerEx obj in objs)
                {
                    if (obj == null) { continue; }

                    // Cancellation is checked only between objects, so the object in progress
                    // finishes, and objects already updated keep their new values.
                    if (cancelFunction != null && cancelFunction())
                    {
                        Log.Information("Recalculation of rules: {Rules} canceled.", rulesStr);
                        operation?.Complete();
                            return;
                    }

                    try
                    {
                        // A failure on one object is logged after Retry gives up, and the loop
                        // moves on to the next object.
                        Retry(obj.ObjID, () =>
                        {
                            Execute(obj, propertyRules, ExecutionContext.NonTransactional);
                        });

                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Error recalculating rules for object {Obj}.", obj.UniqueObjectID());
                    }
                }
                Log.Information("Recalculated rules: {Rules}", rulesStr);
                operation?.Complete();

            }
        }

        /// <summary>
        /// Executes object event handler action.
        /// </summary>
        /// <param name="obj">Current object.</param>
        /// <param name="propertyRules">Property rules.</param>
        public void Execute(ObjVerEx obj, IEnumerable<R> propertyRules, int currentUserID)
        {
            // Exceptions from the transactional run are logged here and not rethrown, so the
            // caller never sees a rule failure.
            if (!Enabled || obj == null || propertyRules == null) { return; }
            List<R> rules = propertyRules.ToList();
            if (!rules.Any()) { return; }

            using (LogContext.PushProperty("ModuleName", Name))
            using (var operation = Operation.At(LogEventLevel.Debug).Begin("Executing event handler action for object {Obj}", obj.UniqueObjectID()))
            {
                try
                {
                    Execute(obj, rules, ExecutionContext.Transactional, currentUserID);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Error in {Module} module on source object {Obj}.", Name, obj.UniqueObjectID());
                }
                operation?.Complete();
            }
        }

        /// <summary>
        /// currentUserID defaults to -1, which ExecuteRules treats as no user, because it only sets
        /// the modifier for IDs above zero.
        /// </summary>
        protected void Execute(ObjVerEx obj, IEnumerable<R> propertyRules, ExecutionContext executionContext, int currentUserID = -1)
        {
            if (!Enabled || obj == null || propertyRules == null) { return; }
            List<R> rules = propertyRules.ToList();

            // Execute ext method
            if (executionContext == ExecutionContext.Transactional)
            {
                // The transactional path updates the object directly in the current call.
                ExecuteRules(obj, currentUserID, rules);
            }
            else if (executionContext == ExecutionContext.NonTransactional)
            {
                // The extension method is named after the module Key, e.g. Key "Auto" gives
                // "AutoRule"; its input carries only the rules' property identifiers (null for a
                // null rule), the object and the user ID.
                string extMethodName = Key + "Rule";
                var input = new AutomaticPropertyModuleExtMethodInput(rules.Select(r => r?.Property), obj, currentUserID);
                ExecuteExtMethod(extMethodName, input, obj.ObjID, obj.Vault);
            }
        }

        /// <summary>
        /// Changes specified properties according to rule.
        /// </summary>
        /// <param name="obj">Object to calculate properties on.</param>
        /// <param name="propertyRules">Rules describing how to calculate properties.</param>
        public void ExecuteRules(ObjVerEx obj, int currentUserID, IEnumerable<R> propertyRules)
        {
            if (obj == null || propertyRules == null) { return; }

            // The loop over a one-element array lets continue act as an early exit for the single
            // object.
            foreach (ObjVerEx o in new ObjVerEx[] { obj })
            {
                // Only rules whose Matches accepts this object are kept; if none do, the object is
                // left untouched.
                List<R> rules = propertyRules?.Where(r => r != null && r.Matches(o))?.ToList();
                if (!(rules?.Any() ?? false))
                {
                    Log.Verbose("Object {Obj} does not match any automatic property rules.", o.UniqueObjectID());
                    continue;
                }

                using (LogContext.PushProperty("Rule", rules.Select(r => r?.Name)))
                {
                    // CalculateProperties returns only values that differ from the stored ones, so
                    // an object whose values are already current is neither checked out nor saved.
                    List<PropertyValue> properties = CalculateProperties(o, rules)?.ToList() ?? new List<PropertyValue>();
                    if (!properties.Any())
                    {
                        Log.Verbose("Property rules have not changed any properties on object {Obj}.", o.UniqueObjectID());
                        continue;
                    }

                    // The flag returned here is handed to EndRequireCheckedOut in the finally
                    // block, which runs even when setting or saving a property throws.
                    bool checkedOutByUs = o.StartRequireCheckedOut();
                    try
                    {
                    foreach (PropertyValue p in properties)
                    {
                        o.SetProperty(p);
                    }
                    o.SaveProperties();
                    // File metadata is updated when at least one matching rule asks for it, even
                    // if that rule's own value did not change.
                    if (rules.Any(r => r?.UpdateMetadataInFiles ?? false))
                    {
                        o.Vault?.ObjectFileOperations?.UpdateMetadataInFile(o.ObjVer, -1, false);
                    }
                    // The modifier is set only for a real user ID; the -1 passed by the bulk path
                    // skips this step.
                    if (currentUserID > 0)
                    {
                        o.TrySetModifiedBy(currentUserID);
                    }
                    }
                    finally
                    {
                    o.EndRequireCheckedOut(checkedOutByUs, currentUserID);
                    }
                    Log.Information("Updated properties {Props} on object {Obj}.", properties.Select(p => p?.PropertyDef), o.UniqueObjectID());

                }
            }
        }

        protected IEnumerable<ObjVerEx> GetObjectsForRecalculation(Vault vault, IEnumerable<R> propertyRules)
        {
            // Duplicate objects from several rules are removed only as far as ObjVerEx equality
            // treats them as equal.
            var objs = new HashSet<ObjVerEx>();
            if (vault == null || propertyRules == null) { return objs; }

            foreach (R rule in propertyRules)
            {
                // Each rule's name and BusinessCritical flag are pushed into the log context, so
                // warnings from its search carry them.
                using (LogContext.PushProperty("Rule", rule?.Name))
                using (LogContext.PushProperty("BusinessCritical", (rule as PropertyBasedRule)?.BusinessCritical))
                {

                    IEnumerable<ObjVerEx> ruleObjs = GetObjectsForRuleRecalculation(vault, rule)
                        ?? new List<ObjVerEx>();
                    foreach (ObjVerEx obj in ruleObjs)
                    {
                        objs.Add(obj);
                    }
                }
            }
            return objs;
        }

        protected IEnumerable<ObjVerEx> GetObjectsForRuleRecalculation(Vault vault, R rule)
        {
            var objs = new List<ObjVerEx>();
            // A failure in any search is logged and not rethrown, and the objects collected before
            // the failure are still returned.
            try
            {
                if (rule is null)
                    return objs;

                IEnumerable<MFSearchBuilder> searches = rule.GetSearchConditions(vault)
                    ?? new List<MFSearchBuilder>();
                foreach (MFSearchBuilder search in searches)
                {
                    // A null search builder or a null result adds nothing.
                    List<ObjVerEx> objsFromSearch = search?.FindEx(MFSearchFlags.MFSearchFlagNone, false) ?? new List<ObjVerEx>();
                    foreach (ObjVerEx obj in objsFromSearch)
                    {
                        objs.Add(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error getting objects for recalculation. Rule will not be recalculated.");
            }
            return objs;
        }

        /// <summary>
        /// Returns null only when obj is null; otherwise it returns a list, which is empty when
        /// nothing changed.
        /// </summary>
        private IEnumerable<PropertyValue> CalculateProperties(ObjVerEx obj, IEnumerable<R> propertyRules)
        {
            if (obj == null) { return null; }

            var properties = new List<PropertyValue>();
            foreach (R autoProp in propertyRules ?? new List<R>())
            {
                using (LogContext.PushProperty("Rule", autoProp?.Name))
                {
                    // A rule whose property is missing or has no resolved ID is skipped, because
                    // PropertyDef needs a numeric ID.
                    if (autoProp?.Property == null || !autoProp.Property.IsIDAvailable) { continue; }

                    TypedValue oldValue = obj.GetProperty(autoProp.Property)?.Value;
                    if (!TryCalculateProperty(obj, autoProp, out TypedValue newValue)) { continue; }

                    // Example: stored null and new null is skipped; stored 5 and new 5 compare as
                    // 0 and are skipped; stored 5 and new null is kept, so the value gets cleared.
                    if (oldValue == null && newValue == null) { continue; }
                    if (oldValue != null && newValue != null && MFilesHelpers.Compare(oldValue, newValue) == 0) { continue; }

                    Log.Verbose("Old value of property {PropID} on object {Obj} differs from its new value. Old value: {OldValue}, new value: {NewValue}.",
                        autoProp.Property, obj.UniqueObjectID(), oldValue?.DisplayValue, newValue?.DisplayValue);
                    // The same newValue is assigned to both TypedValue and Value.
                    properties.Add(new PropertyValueClass
                    {
                        PropertyDef = autoProp.Property.ID,
                        TypedValue = newValue,
                        Value = newValue
                    });
                }
            }
            return properties;
        }

        /// <summary>
        /// Creates command for recalculating properties for admin dashboard.
        /// </summary>
        /// <param name="config">Module configuration.</param>
        /// <returns>Command.</returns>
        private CustomDomainCommand CreateRecalculateCommand(C config)
        {
            // Uses the same filter as the RecalculateProperties overload without a rule list, so
            // the confirm dialog names the enabled rules marked for recalculation.
            List<R> rules = config? .Rules?.Where(r => r != null && r.Enabled && r.RecalculateProperties)?.ToList()
                ?? new List<R>();
            // Example: rules named A and B give "Are you sure? \nThe following rules will
            // recalculate:\nA\nB"; with no rules the dialog says none are configured.
            string rulesStr = rules.Any() ? "Are you sure? \nThe following rules will recalculate:\n" + string.Join("\n", rules.Where(r => r != null).Select(r => r.Name)) : "No properties configured.";
            return new CustomDomainCommand()
            {
                ID = "runOnce" + Key + "Cmd",
                DisplayName = "Recalculate properties",
                Blocking = false,
                ConfirmMessage = rulesStr,
                Execute = (context, clientOperations) =>
                {
                    // The module Name is passed as the argument to the vault extension method, and
                    // the dashboard is refreshed afterwards.
                    context?.Vault?.ExtensionMethodOperations?.ExecuteVaultExtensionMethod("ExecuteRecalculateCommand", this.Name);
                    clientOperations?.RefreshDashboard();
                }
            };
        }

        /// <summary>
        /// Distincts properties on all rules.
        /// </summary>
        /// <param name="rules">Rules with properties.</param>
        /// <returns>Dictionary with <paramref name="rules"/> distinct properties. The key is <see cref="MFIdentifier.ID"/>.</returns>
        private static Dictionary<int, MFIdentifier> DistinctProperties(IEnumerable<R> rules)
        {
            var props = new Dictionary<int, MFIdentifier>();
            List<R> propRules = rules?.ToList() ?? new List<R>();
            foreach (R pr in propRules)
            {
                if (pr?.Property != null && pr.Enabled && pr.Property.IsIDAvailable && pr.Property.ID > -1)
                {
                    props[pr.Property.ID] = pr.Property;
                }
            }
            return props;
        }
        #endregion Methods

        #region CommandMethod

        /// <summary>
        /// Creates command for stopping properties recalculation for admin dashboard.
        /// </summary>
        /// <returns>Command.</returns>
        private CustomDomainCommand StopRecalculateCommand(C config)
        {
            // Unlike the recalculate command, this lists every enabled rule, whether or not it is
            // marked for recalculation.
            List<R> rules = config? .Rules?.Where(r => r != null && r.Enabled)?.ToList()
                ?? new List<R>();
            string rulesStr = rules.Any() ? "Are you sure? \nRecalculation of the following rules will be stopped, if executing: \n" + string.Join("\n", rules.Where(r => r != null).Select(r => r.Name)) : "No enabled property rules configured.";
            return new CustomDomainCommand()
            {
                ID = "StopRecalculate" + Key + "Cmd",
                DisplayName = "Stop recalculation",
                Blocking = false,
                ConfirmMessage = rulesStr,
                Execute = (context, clientOperations) =>
                {
                    // Both commands pass the module Name, so the extension method receives the
                    // name of the module whose run is to stop.
                    context?.Vault?.ExtensionMethodOperations?.ExecuteVaultExtensionMethod("StopRecalculateCommand", this.Name);
                    clientOperations?.RefreshDashboard();
                }
            };
        }
        #endregion CommandMethod
    }
}
