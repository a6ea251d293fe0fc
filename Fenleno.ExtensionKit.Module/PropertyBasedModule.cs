/*
 * Computes property values from configured rules and writes any that changed back to M-Files
 * objects, working from two entry points. Event handlers call ExecuteInEventHandler, which runs
 * the rules in a transactional context through ExecuteRules. Periodic and on-demand recalculation
 * first collect matching objects for each rule and merge them into one set. Each object is then
 * run through Execute non-transactionally, which calls a vault extension method, with retries and
 * a recorded result per object. CalculateAndSaveProperties filters rules with MatchesSource and
 * gets only the changed values from CalculateProperties, then checks out, saves and checks the
 * object back in. The two dashboard commands are built from the configuration in the constructor
 * and rebuilt on every configuration update.
 */
using Serilog;
using MFilesAPI;
using MFiles.VAF;
using MFiles.VAF.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Module.Config;
using MFiles.VAF.Configuration;
using SerilogTimings;
using Fenleno.ExtensionKit.Common.Config.Environments;
using MFiles.VAF.Configuration.AdminConfigurations;
using Fenleno.ExtensionKit.Common;
using Serilog.Context;
using Serilog.Events;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.OperationExecution;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.ExtensionMethods;

namespace Fenleno.ExtensionKit.Module.Modules.PropertyBased
{
    using ExecutionContext = Fenleno.ExtensionKit.VAF.Common.ExecutionContext;

    public abstract partial class PropertyBasedModule<C, R, A> : BaseModule<C, A>, IPropertyBasedModule
        where C : PropertyBasedModuleConfig<R, A> // Configuration object type.
        where R : PropertyBasedRule
        where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Implemented per module to produce the new value of the rule's property for the object;
        /// any exception it throws is caught by TryCalculateProperty, so only that rule is skipped.
        /// </summary>
        protected abstract TypedValue CalculateRule(ObjVerEx obj, R rule);

        /// <summary>
        /// Returned as the base rule type; RecalculatePeriodic casts each entry to R, so an entry
        /// of another rule type becomes null and is skipped by the later null checks.
        /// </summary>
        public abstract IEnumerable<PropertyBasedRule> GetRulesForPeriodicRecalculation();

        public override IEnumerable<ValidationFinding> Validate(C config)
        {
            // The base findings may be null, so they are copied into a list that the uniqueness
            // findings can be appended to.
            var findings = base.Validate(config)?.ToList() ?? new List<ValidationFinding>();

            foreach (var finding in ValidateRuleNamesUnique(config))
            {
                findings.Add(finding);
            }

            return findings;
        }

        /// <summary>
        /// Yields one error for each repeat rather than one per name: rules named A, B, A, A give
        /// two errors for A. Null rules and empty names are ignored, and the HashSet uses the
        /// default comparer, so names differing only in case count as different.
        /// </summary>
        protected IEnumerable<ValidationFinding> ValidateRuleNamesUnique(C config)
        {
            // A null config or a null Rules list gives an empty list, which produces no findings.
            var rules = (config as PropertyBasedModuleConfig<R, A>)?.Rules ?? new List<R>();
            var ruleNames = new HashSet<string>();

            foreach (var rule in rules)
            {
                if (rule == null || string.IsNullOrEmpty(rule.Name)) continue;
                if (ruleNames.Contains(rule.Name))
                {
                    yield return new ValidationFinding(ValidationFindingType.Error,rule.Name, $"Rule name '{rule.Name}' is not unique in {Name} module.");
                }
                ruleNames.Add(rule.Name);
            }
        }

        protected PropertyBasedModule(IApplicationLicense license, C config, EnvironmentsConfiguration env, string vaultApplicationClassName,
         Vault permanentVault, MFiles.VAF.AppTasks.TaskManager taskManager)
            : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
            // Nothing is added when Commands is null.
            Commands?.Add(CreateRecalculateCommand(config));
            Commands?.Add(StopRecalculateCommand(config));
        }

        public override void OnConfigUpdate(Vault vault, C oldConfig, C newConfig, EnvironmentsConfiguration env)
        {
            base.OnConfigUpdate(vault, oldConfig, newConfig, env);

            // The command list is rebuilt whenever the configuration changes, because the
            // confirmation texts and IDs come from the new configuration.
            Commands?.Clear();
            // Clear removes every entry in Commands, so after an update the list holds just these
            // two commands.
            Commands?.Add(CreateRecalculateCommand(newConfig));
            Commands?.Add(StopRecalculateCommand(newConfig));
        }

        /// <summary>
        /// On failure the exception is logged, value is set to null and false is returned, so
        /// CalculateProperties skips that rule and still evaluates the remaining rules.
        /// </summary>
        protected bool TryCalculateProperty(ObjVerEx obj, R rule, out TypedValue value)
        {
            try
            {
                value = CalculateRule(obj, rule);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error calculating value for property {PropID} on object {Obj}, version {ObjVer}.", rule?.Property, obj?.TryGetObjIDString(), obj?.TryGetObjVerString());
                value = default;
                return false;
            }
        }

        /// <summary>
        /// Recalculate properties configured for periodic recalculation.
        /// </summary>
        /// <param name="permanentVault">Vault</param>
        public void RecalculatePeriodic(Vault permanentVault)
        {
            // No cancel function is passed, so a periodic run always processes every object it
            // finds.
            RecalculateProperties(permanentVault, GetRulesForPeriodicRecalculation()?.Select(r => r as R));
        }

        /// <summary>
        /// Recalculate properties when command button is pressed.
        /// </summary>
        /// <param name="permanentVault">Vault</param>
        /// <param name="cancelFunction">Function to check if recalculation is to be canceled.</param>
        public void RecalculateOnDemand(Vault permanentVault, Func<bool> cancelFunction = default)
        {
            // Uses the same filter as CreateRecalculateCommand, so the rules listed in the
            // confirmation are the ones run when the command fires.
            var rules = (Config as PropertyBasedModuleConfig<R, A>)?.Rules?.Where(r => r != null && r.Enabled && r.RecalculateProperties)?.ToList() ?? new List<R>();
            RecalculateProperties(permanentVault, rules, cancelFunction);
        }

        /// <summary>
        /// Recalculate properties in the list of rules when command button is pressed.
        /// </summary>
        /// <param name="permanentVault">Vault</param>
        /// <param name="rules">Property rules.</param>
        /// <param name="cancelFunction">Function to check if recalculation is to be canceled.</param>
        public void RecalculateProperties(Vault permanentVault, IEnumerable<R> rules, Func<bool> cancelFunction = default)
        {
            // A disabled module, a null vault or a null rule list returns without logging
            // anything.
            if (!Enabled || permanentVault == default || rules == default)
                return;

            var rulesForRecalculation = rules.ToList();
            if (!rulesForRecalculation.Any()) return;
            // Labels each rule for logging by its Name, falling back to its property identifier
            // when the name is blank; equal labels collapse into one set entry.
            var rulesSet = new HashSet<string>(rulesForRecalculation.Select(r => !string.IsNullOrWhiteSpace(r?.Name) ? r.Name : (r as PropertyBasedRule)?.Property?.ToString()).ToList());
            Log.Information("Recalculating rules: {Rules}", rulesSet);

            // These using declarations keep the log properties and the timed operation open until
            // the method returns.
            using var loggingContext = LogContext.PushProperty("ModuleName", Name);
            using var rulesLoggingContext = LogContext.PushProperty("Rules", rulesSet);
            using var operation = Operation.At(LogEventLevel.Debug).Begin("Property recalculation");
            {
                Log.Verbose("Getting objects for rules recalculation.");
                // Objects found by several rules are merged here, so each object is executed once
                // with the whole rule list.
                var objsForRecalculation = GetObjectsForRecalculation(permanentVault, rulesForRecalculation)?.ToList() ?? new List<ObjVerEx>();
                Log.Information("Recalculating rules in {ObjectsForRecalculationCount} objects.", objsForRecalculation.Count);

                var operationExecution = new ObjectBasedExecution(objsForRecalculation, "Recalculation", "object");

                foreach (var obj in objsForRecalculation)
                {
                    if (obj == null)
                        continue;
                    // Cancellation is checked only before each object, so an object already
                    // running finishes; objects not reached get no recorded result.
                    if (cancelFunction != default && cancelFunction())
                    {
                        Log.Information("Recalculation canceled.");
                        break;
                    }
                    try
                    {
                        // Each object is retried on its own. When the retries still fail, the
                        // object is recorded as Failed and the loop goes on to the next object. A
                        // Skipped result means execution ran but returned false, for example when
                        // no rule matched or nothing changed.
                        Retry(obj.ObjID, () =>
                        {
                            // The -1 user ID is passed on to Execute; CalculateAndSaveProperties
                            // sets modified-by only for IDs above zero.
                            var result = Execute(obj, rulesForRecalculation, ExecutionContext.NonTransactional, currentUserID: -1)
                                ? OperationResult.Succeeded
                                : OperationResult.Skipped;
                            Log.Information("Rules recalculation for object {Obj}, version {ObjVer} {RecalculationResult}.", obj.TryGetObjIDString(), obj.TryGetObjVerString(), result);
                            operationExecution.SetObjectOperationResult(obj, result);
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Error recalculating rules for object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                        operationExecution.SetObjectOperationResult(obj, OperationResult.Failed);
                    }
                }

                // The summary is written after the loop ends, including when it was cancelled.
                operationExecution.LogObjectOperationResults();
            }
            operation?.Complete();
        }

        /// <summary>
        /// Runs from an event handler in the transactional context; exceptions are logged and not
        /// rethrown, so a rule failure does not propagate to the caller.
        /// </summary>
        public void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<R> propertyRules, int currentUserID)
        {
            if (!Enabled || obj == default || propertyRules == default) return;
            var propertyRulesForExecution = propertyRules.ToList();

            if (!propertyRulesForExecution.Any()) return;

            try
            {
                ExecuteMeasurePerformance(obj, propertyRulesForExecution, ExecutionContext.Transactional, currentUserID);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error in {Module} module on source object {Obj}, version {ObjVer}.", Name, obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }
        }

        /// <summary>
        /// Transactional runs the rules in process through ExecuteRules. NonTransactional calls the
        /// vault extension method named Key + "Rule", passing the rules' property identifiers, the
        /// object and the user. Any other context returns false.
        /// </summary>
        protected bool Execute(ObjVerEx obj, IEnumerable<R> propertyRules, ExecutionContext executionContext, int currentUserID = -1)
        {
            if (!Enabled || obj == default || propertyRules == default)
                return false;

            var rules = propertyRules.ToList();
            
            if (executionContext == ExecutionContext.Transactional)
            {
                return ExecuteRules(obj, currentUserID, rules);
            }
            if (executionContext == ExecutionContext.NonTransactional)
            {
                var extIdString = Key + "Rule";
                var resultString = ExecuteExtMethod<AutomaticPropertyModuleExtMethodInput>(extIdString, new AutomaticPropertyModuleExtMethodInput(rules.Select(r => (r as PropertyBasedRule)?.Property), obj, currentUserID), obj.ObjID, obj.Vault);
                // A blank or unparseable reply counts as false. bool.TryParse ignores case, so
                // "True" or "true" give true, while "yes" gives false.
                return !string.IsNullOrWhiteSpace(resultString) ? bool.TryParse(resultString, out bool result) && result : false;
            }
            return false;
        }

        /// <summary>
        /// Times one execution: a true result completes the timed operation, and a false result
        /// cancels it, so only runs that report a change are logged as completed.
        /// </summary>
        protected void ExecuteMeasurePerformance(ObjVerEx obj, IEnumerable<R> propertyRules, ExecutionContext executionContext, int currentUserID = -1)
        {
            using var loggingContext = LogContext.PushProperty("ModuleName", Name);
            List<R> rulesForExecution = propertyRules?.ToList() ?? new List<R>();

            using var rulesLoggingContext = LogContext.PushProperty("Rules", rulesForExecution.Select(r => r?.Name));
            using var operation = Operation.At(LogEventLevel.Debug).Begin("Rule executed for {ObjId} object, version {ObjVer}:", obj.TryGetObjIDString(), obj.TryGetObjVerString());
            {
                if (Execute(obj, rulesForExecution, executionContext, currentUserID))
                    operation?.Complete();
                else
                    operation?.Cancel();
            }
        }

        /// <summary>
        /// Returns true only when at least one property value changed and was saved; false means no
        /// rule matched or no value changed.
        /// </summary>
        protected bool CalculateAndSaveProperties(ObjVerEx obj, int currentUserID, IEnumerable<R> propertyRules)
        {
            if (obj == null || propertyRules == null)
            {
                return false;
            }

            // Each rule's source conditions are checked here, so rules that do not apply to the
            // object are neither calculated nor logged as applied.
            var rulesForExecution = propertyRules.Where(r => r != null && MatchesSource(obj, r)).ToList();

            if (!rulesForExecution.Any())
            {
                Log.Verbose("Object {Obj}, version {ObjVer} does not match conditions for any automatic property rules.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                return false;
            }

            using var rulesLoggingContext = LogContext.PushProperty("Rules", rulesForExecution.Select(r => r.Name));

            // A null result, which CalculateProperties returns when the object has no properties,
            // is treated as no changes.
            var properties = CalculateProperties(obj, rulesForExecution)?.ToList() ?? new List<PropertyValue>();

            if (!properties.Any())
            {
                Log.Verbose("Property rules have not changed any properties on object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                return false;
            }

            // The checkout state returned here is handed back in the finally block, so the object
            // is checked in again even when saving throws.
            var checkedOut = obj.StartRequireCheckedOut();
            try
            {
            foreach (var prop in properties)
            {
                obj.SetProperty(prop);
            }
            // All changed values are set before a single save, so the object gets one new version
            // per run rather than one per property.
            obj.SaveProperties();

            // File metadata is refreshed when any of the matched rules asks for it, not only the
            // rules whose value changed.
            if (rulesForExecution.Any(r => r != null && r.UpdateMetadataInFiles))
            {
                obj.Vault?.ObjectFileOperations?.UpdateMetadataInFile(obj.ObjVer);
            }

            // Modified-by is set only for a real user ID; recalculation passes -1, which leaves it
            // unchanged.
            if (currentUserID > 0)
            {
                obj.TrySetModifiedBy(currentUserID);
            }
            }
            finally
            {
            obj.EndRequireCheckedOut(checkedOut, currentUserID);
            }

            Log.Information("Updated properties {Props} on object {Obj}, version {ObjVer}.", properties.Select(p => (int?)p?.PropertyDef), obj.TryGetObjIDString(), obj.TryGetObjVerString());

            return true;
        }

        /// <summary>
        /// Checks whether the object matches rule's search conditions for application/user/environment.
        /// </summary>
        /// <param name="source">Source object.</param>
        /// <param name="rule">Property rule.</param>
        /// <returns></returns>
        public bool MatchesSource(ObjVerEx source, R rule)
        {
            // A null or disabled rule or a null source gives false without calling rule.Matches. A
            // non-match abandons the timed operation and a match completes it.
            using var rulesLoggingContext = LogContext.PushProperty("Rules", new[] { rule?.Name });
            using var businessRuleLoggingContext = LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical);
            using var matchOperation = Operation.At(LogEventLevel.Debug).Begin("Checking if object {Obj}, version {ObjVer}, matches rule source conditions", source.TryGetObjIDString(), source.TryGetObjVerString())?.EnrichWith("ModuleName", Name);
            {
                var match = rule != null && rule.Enabled && source != default && rule.Matches(source);
                if (!match)
                {
                    matchOperation?.Abandon();
                }
                else
                {
                    matchOperation?.Complete();
                }
                return match;
            }
        }

        /// <summary>
        /// Get objects to recalculate
        /// </summary>
        /// <param name="vault">Vault</param>
        /// <param name="propertyRules">Collection of rules.</param>
        /// <returns>Hash set of objects matching to properties recalculation conditions.</returns>
        protected IEnumerable<ObjVerEx> GetObjectsForRecalculation(Vault vault, IEnumerable<R> propertyRules)
        {
            // The set merges objects found by several rules, to the extent that ObjVerEx equality
            // treats them as the same object.
            var resultingSet = new HashSet<ObjVerEx>();
            if (vault == default || propertyRules == default)
                return resultingSet;

            foreach (var rule in propertyRules)
            {
                using var rulesLoggingContext = LogContext.PushProperty("Rules", new[] { rule?.Name });
                using var businessRuleLoggingContext = LogContext.PushProperty("BusinessCritical", (rule as PropertyBasedRule)?.BusinessCritical);

                // Failures are handled per rule inside GetObjectsForRuleRecalculation, so one
                // failing search does not stop the other rules from being collected.
                var result = GetObjectsForRuleRecalculation(vault, rule) ?? new List<ObjVerEx>();
                foreach (var objVerEx in result)
                {
                    resultingSet.Add(objVerEx);
                }
            }

            return resultingSet;
        }

        /// <summary>
        /// Get objects to recalculate
        /// </summary>
        /// <param name="vault">Vault</param>
        /// <param name="rule">Rule to get objects for.</param>
        /// <returns>Hash set of objects matching to properties recalculation conditions.</returns>
        protected IEnumerable<ObjVerEx> GetObjectsForRuleRecalculation(Vault vault, R rule)
        {
            // A failure in any search is logged, and the objects found before it are still
            // returned; an object found by two conditions of one rule appears twice until the
            // caller's set merges it.
            var resultingSet = new List<ObjVerEx>();
            try
            {
                if (rule == null)
                    return resultingSet;

                var conditions = rule.GetSearchConditions(vault) ?? new List<MFSearchBuilder>();
                foreach (var condition in conditions)
                {
                    if (condition == null)
                        continue;

                    var result = condition?.FindEx() ?? new List<ObjVerEx>();
                    foreach (var objVerEx in result)
                    {
                        resultingSet.Add(objVerEx);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error getting objects for recalculation. Rule will not be recalculated.");
            }

            return resultingSet;
        }


        /// <summary>
        /// Works on the live object but restores a clone of its original properties at the end, so
        /// the object is unchanged in memory. Each changed value is set before the next rule runs,
        /// so later rules see earlier results and rule order matters. Returns only the changed
        /// values, or null when the object or its properties are null.
        /// </summary>
        private IEnumerable<PropertyValue> CalculateProperties(ObjVerEx obj, IEnumerable<R> propertyRules)
        {
            var objProperties = obj?.Properties?.Clone() ?? default;
            if (obj == null || objProperties == default)
                return default;

            var propValues = new List<PropertyValue>();

            foreach (var rule in propertyRules ?? new List<R>())
            {
                using var rulesLoggingContext = LogContext.PushProperty("Rules", new[] { rule?.Name });

                // Rules without a resolvable property ID are skipped, since the PropertyValue
                // below needs the numeric ID.
                if (rule == null || rule.Property == null || !rule.Property.IsIDAvailable)
                    continue;

                TypedValue oldValue = obj.GetProperty(rule.Property)?.Value ?? default;

                // A rule is skipped when calculation fails, when old and new are both null, or
                // when both are set and Compare finds them equal. For example, an old null and a
                // new value of 5 count as a change, and so do an old 5 and a new null.
                if (!TryCalculateProperty(obj, rule, out TypedValue newValue) || oldValue == default && newValue == default || oldValue != default && newValue != default && MFilesHelpers.Compare(oldValue, newValue) == 0)
                    continue;

                Log.Verbose("Old value of property {PropID} on object {Obj}, version {ObjVer}, differs from its new value. Old value: {OldValue}, new value: {NewValue}.", rule.Property, obj.TryGetObjIDString(), obj.TryGetObjVerString(), oldValue?.DisplayValue, newValue?.DisplayValue);

                var propValue = new PropertyValueClass { PropertyDef = rule.Property.ID, TypedValue = newValue, Value = newValue };
                obj.SetProperty(propValue);
                propValues.Add(propValue);
            }
            
            // Restores the original properties after all rules have run, so the changes are only
            // saved later by CalculateAndSaveProperties.
            ObjectHelpers.ResetObjectProperties(obj, objProperties);

            return propValues;
        }

        /// <summary>
        /// The confirmation lists the enabled rules that have RecalculateProperties set. Running
        /// the command calls the vault extension method "ExecuteRecalculateCommand" with the module
        /// Name, then refreshes the dashboard.
        /// </summary>
        private CustomDomainCommand CreateRecalculateCommand(C config)
        {
            var rules = (config as PropertyBasedModuleConfig<R, A>)?.Rules?.Where(r => r != null && r.Enabled && r.RecalculateProperties)?.ToList() ?? new List<R>();
            var rulesDisplayString = rules.Any()
                ? $"Are you sure? \nThe following rules will recalculate:\n{string.Join("\n",rules.Where(r => r != null).Select(r => r.Name))}"
                : "No properties configured.";
            return new CustomDomainCommand()
            {
                ID = "runOnce" + Key + "Cmd",
                DisplayName = "Recalculate properties",
                Blocking = false,
                ConfirmMessage = rulesDisplayString,
                Execute = (c, o) =>
                {
                    if (c?.Vault != null)
                    {
                        c.Vault.ExtensionMethodOperations?.ExecuteVaultExtensionMethod("ExecuteRecalculateCommand", Name);
                    }
                    o?.RefreshDashboard();
                }
            };
        }

        /// <summary>
        /// Keys enabled rules by property ID, skipping rules without an available ID or with a
        /// negative ID. When two rules target the same property, for example ID 1050, the later
        /// rule's identifier overwrites the earlier one.
        /// </summary>
        private static Dictionary<int, MFIdentifier> DistinctProperties(IEnumerable<R> rules)
        {
            var rulesList = rules?.ToList() ?? new List<R>();

            var properties = new Dictionary<int, MFIdentifier>();
            foreach (var rule in rulesList)
            {
                if (rule?.Property != default && rule.Enabled && rule.Property.IsIDAvailable && rule.Property.ID > -1)
                {
                    properties[rule.Property.ID] = rule.Property;
                }
            }

            return properties;
        }

        /// <summary>
        /// Unlike the recalculate command, the confirmation lists every enabled rule, whether or
        /// not it has RecalculateProperties set. Running the command calls the vault extension
        /// method "StopRecalculateCommand" with the module Name, then refreshes the dashboard.
        /// </summary>
        private CustomDomainCommand StopRecalculateCommand(C config)
        {
            var rules = (config as PropertyBasedModuleConfig<R, A>)?.Rules?.Where(r => r != null && r.Enabled)?.ToList() ?? new List<R>();
            var rulesDisplayString = rules.Any()
                ? $"Are you sure? \nRecalculation of the following rules will be stopped, if executing: \n{string.Join("\n",rules.Where(r => r != null).Select(r => r.Name))}"
                : "No enabled property rules configured.";
            return new CustomDomainCommand()
            {
                ID = "StopRecalculate" + Key + "Cmd",
                DisplayName = "Stop recalculation",
                Blocking = false,
                ConfirmMessage = rulesDisplayString,
                Execute = (c, o) =>
                {
                    if (c?.Vault != null)
                    {
                        c.Vault.ExtensionMethodOperations?.ExecuteVaultExtensionMethod("StopRecalculateCommand", Name);
                    }

                    o?.RefreshDashboard();
                }
            };
        }
    }
}
