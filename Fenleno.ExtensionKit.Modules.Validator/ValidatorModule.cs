/*
 * Checks M-Files objects against configured validation rules inside event handlers and stops the
 * event by throwing when a rule's conditions fail. ExecuteInEventHandler passes each rule whose
 * vault search matches to ExecuteRuleInMemory. That method calls Validate, which calls
 * ValidateObject, which calls ValidateProperty for each property rule and each object that rule's
 * value source returns. ValidateProperty compares the object's actual property value with an
 * expected value built from the condition, using an operator from OperatorsFactory. Exception
 * messages from all failing rules are gathered, placed after the configured error message, and
 * thrown together as one ValidationRuleException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Core;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Operators;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Modules.Validator.Config;
using Fenleno.ExtensionKit.Modules.Validator.Exceptions;
using NLog;

namespace Fenleno.ExtensionKit.Modules.Validator
{
    /// <summary>
    /// A trigger-based module that never changes the vault: the rule modifications it returns are
    /// empty, and its only effect is to throw.
    /// </summary>
    public class ValidatorModule : TriggerBasedModuleHybrid<Configuration, ObjectValidationRuleGroup, ObjectValidationRule, AdvancedModuleSettings>
    {
        public override ushort EventId => 8020;

        public override string Key { get; } = "Validator";

        public override string Name { get; } = "Validation ";

        public override string Description { get; } = "Define rules for extended object and property validation.";

        public ValidatorModule(IApplicationLicense license, Configuration config, EnvironmentsConfiguration env,
            string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager)
            : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
            // Commands is cleared here and again after each configuration update, so the module
            // exposes no commands whenever Commands is non-null.
            Commands?.Clear();
        }

        /// <summary>
        /// Each rule runs inside its own try/catch, so one failing rule does not stop the others,
        /// and every failure is reported at once. Exceptions that escape the loop itself are only
        /// logged, and any messages already collected are still thrown.
        /// </summary>
        protected override void ExecuteInEventHandler(ObjVerEx obj,
            IEnumerable<(ObjectValidationRule, TriggerMatchType)> rules,
            int currentUserID,
            MFEventHandlerType eventType)
        {
            if (!Enabled || obj == null || rules == null)
                return;

            // The sequence is materialised so that the emptiness check and the loop do not
            // enumerate it twice.
            var rulesList = rules.ToList();
            if (!rulesList.Any())
                return;

            using var _ = NLog.ScopeContext.PushProperty("ModuleName", Name);
            using var operation = new Common.Config.Common.Logging.Operation(Logger, $"Executing {Name} event handler action for object {obj.TryGetObjIDString()}, version {obj.TryGetObjVerString()}", LogLevel.Debug, LogLevel.Debug);

            // Enabled is checked again after the logging operation has started, and the operation
            // is completed before returning.
            if (!Enabled)
            {
                operation?.Complete();
                return;
            }

            var validationExceptions = new List<string>();

            try
            {
                foreach (var (ruleObj, matchType) in rulesList)
                {
                    using var rulesScope = ScopeContext.PushProperty("Rules", new string[] { ruleObj?.Name });
                            using var businessCriticalScope = ScopeContext.PushProperty("BusinessCritical", ruleObj?.BusinessCritical);

                    try
                    {
                        // Rules whose vault search does not match are skipped; the matched search
                        // result is passed on as the vault search object.
                        if (!VaultSearchMatches(ruleObj, obj, out var vaultSearchResult))
                            continue;

                        ExecuteRuleInMemory(obj, vaultSearchResult, ruleObj, matchType, ExecutionContext.EventHandler, currentUserID);
                    }
                    catch (Exception ex)
                    {
                        // Trimming drops the trailing newline that ThrowIfErrorsExist appends, so
                        // the joined messages have no blank lines between rules.
                        validationExceptions.Add(ex.Message?.Trim());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error in {Module} module on source object {Obj}, version {ObjVer}.", Name, obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }

            if (validationExceptions.Any())
            {
                var exceptionSb = new StringBuilder();
                // Example: with ErrorMessage "Cannot save." and failures "A" and "B", the thrown
                // message is "Cannot save.", "A" and "B" on separate lines.
                if (!string.IsNullOrWhiteSpace(Config?.ErrorMessage))
                    exceptionSb.AppendLine(Config.ErrorMessage);
                exceptionSb.AppendLine(string.Join(System.Environment.NewLine, validationExceptions));

                throw new ValidationRuleException(exceptionSb.ToString());
            }
        }

        /// <summary>
        /// Performs validation only and returns modifications built with a null fourth argument.
        /// When any errors are found it throws a ValidationRuleException instead of returning.
        /// </summary>
        protected override UncommittedRuleModifications ExecuteRuleInMemory(ObjVerEx triggerObj, ObjVerEx vaultSearch, ObjectValidationRule rule, TriggerMatchType matchType, ExecutionContext executionContext, int currentUserID = -1)
        {
            using var ruleNamePropertyScopeContext = NLog.ScopeContext.PushProperty("Rules", new string[] { rule?.Name });
            using var businessCriticalPropertyScopeContext = NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            var uncommittedModifications = new UncommittedRuleModifications(rule, triggerObj?.ObjID, vaultSearch?.ObjID, null);

            // A null trigger object, a null rule or a disabled rule passes without being
            // validated.
            if (triggerObj == null || rule == null || !rule.Enabled)
                return uncommittedModifications;

            // Validate catches and logs its own exceptions, so the list here holds only condition
            // failure messages.
            var validationExceptions = Validate(triggerObj, vaultSearch, rule) ?? new List<string>();
            ThrowIfErrorsExist(validationExceptions);

            return uncommittedModifications;
        }

        public override void OnConfigUpdate(Vault vault, Configuration oldConfig, Configuration newConfig, EnvironmentsConfiguration env)
        {
            using var _ = NLog.ScopeContext.PushProperty("ModuleKey", Key);
            using var __ = NLog.ScopeContext.PushProperty("ModuleName", Name);

            base.OnConfigUpdate(vault, oldConfig, newConfig, env);

            Commands?.Clear();
        }

        /// <summary>
        /// Joins messages with a blank line between them, so ["A","B"] becomes "A", an empty line,
        /// then "B". An empty or null list does not throw.
        /// </summary>
        private void ThrowIfErrorsExist(IEnumerable<string> validationErrors)
        {
            // The List produced by Validate is not a string array, so it is copied with ToArray.
            var validationErrorsArray = validationErrors as string[] ?? validationErrors?.ToArray();
            if (validationErrorsArray == null || !validationErrorsArray.Any())
                return;

            var sb = new StringBuilder();
            for (var i = 0; i < validationErrorsArray.Length; i++)
            {
                var validationError = validationErrorsArray[i];
                if (i > 0)
                    sb.AppendLine();

                sb.AppendLine(validationError);
            }

            throw new ValidationRuleException(sb.ToString());
        }

        /// <summary>
        /// If ValidateObject throws, the exception is logged and the rule reports no errors, so
        /// that rule is treated as passing.
        /// </summary>
        private List<string> Validate(ObjVerEx obj, ObjVerEx searchResult, ObjectValidationRule rule)
        {
            var validationErrors = new List<string>();

            using var _ = NLog.ScopeContext.PushProperty("Rules", new string[] { rule?.Name });
            using var __ = NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            if (obj == null || rule == null || !rule.Enabled)
                return validationErrors;

            try
            {
                ValidateObject(rule, obj, searchResult, out var objValidationErrors);

                if (objValidationErrors != null && objValidationErrors.Any())
                    validationErrors.AddRange(objValidationErrors);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error validating rule on {Obj}, version {ObjVer}.", obj?.TryGetObjIDString(), obj?.TryGetObjVerString());
            }

            return validationErrors;
        }

        /// <summary>
        /// With MatchType Any, the first passing check clears all messages collected so far and
        /// returns, so the rule passes. Otherwise every failing object under every property rule
        /// adds a message. An exception while fetching objects or checking one property rule
        /// becomes an "Unable to validate" message, and the remaining property rules are still
        /// checked.
        /// </summary>
        private void ValidateObject(ObjectValidationRule rule, ObjVerEx triggerSource, ObjVerEx vaultSearchResult, out List<string> validationErrors)
        {
            validationErrors = new List<string>();

            if (rule == null)
                return;

            var propertyRules = rule.PropertyValidationRules ?? new List<PropertyValidationRule>();
            foreach (var propertyRule in propertyRules)
            {
                if (propertyRule == null)
                    continue;

                try
                {
                    // Each matching object from the vault search is checked in turn.
                    foreach (var validateOn in propertyRule.ValueFrom.GetObjects(triggerSource, vaultSearchResult, propertyRule.ExcludeSourceFromVaultSearchResults, propertyRule.StaticVaultSearchFilters, propertyRule.DynamicVaultSearchFilters, propertyRule.SpecifySearchSort))
                    {
                        var result = ValidateProperty(propertyRule, validateOn);
                        if (result)
                        {
                            if (rule.MatchType == PropertyValidationRulesMatchType.Any)
                            {
                                // Example: under Any, property rule 1 fails on object X and adds a
                                // message, then property rule 2 passes; the list is reset to empty
                                // and the rule passes.
                                validationErrors = new List<string>();
                                return;
                            }
                        }

                        // A custom message has its placeholders expanded against the failing
                        // object; otherwise a default message names the condition.
                        if (!result)
                            validationErrors.Add(string.IsNullOrWhiteSpace(propertyRule.CustomErrorMessage) ? $"Condition '{propertyRule.Name}' is not satisfied." : validateOn?.ExpandPlaceholderText(propertyRule.CustomErrorMessage, true, false));
                    }
                }
                catch (Exception ex)
                {
                    validationErrors.Add($"Unable to validate condition '{propertyRule.Name}'. {OtherHelpers.MFilesErrorMessage(ex)}");
                }
            }
        }

        /// <summary>
        /// Returns false only when the operator's comparison fails. A disabled rule, a null source,
        /// no object to check, no expected value or no operator all count as passing.
        /// </summary>
        private bool ValidateProperty(PropertyValidationRule rule, ObjVerEx src)
        {
            using var _ = NLog.ScopeContext.PushProperty("Rules", new string[] { rule?.Name });
            using var __ = NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            if (rule == null || !rule.Enabled || src == null)
                return true;

            // Get the property (or something else) we're going to validate in this rule.
            var validateOn = rule.FetchObjectToValidatePropertyOn(src);
            if (validateOn == null)
                return true;

            // Fetch the expected value of the property. This value will be used in the specified comparison operation.
            var expectedValue = FetchExpectedPropertyValueForValidation(rule, validateOn);
            if (expectedValue == null)
            {
                Logger.Trace("Unable to get expected value of property for validation on object {Obj}, version {ObjVer}.", src.TryGetObjIDString(), src.TryGetObjVerString());
                return true;
            }

            // Fetch the actual value of the property.
            var actualValue = FetchActualPropertyValueForValidation(rule, validateOn);
            if (actualValue == null)
            {
                Logger.Trace("Unable to fetch actual value of property for validation on object {Obj}, version {ObjVer}.", src.TryGetObjIDString(), src.TryGetObjVerString());

                // Try to handle case where trying to validate that a property doesn't exist (e.g. IsEmpty).
                actualValue = new TypedValue();
                actualValue.SetValueToNULL(expectedValue.DataType);
            }

            // Fetch the operator we'll use to perform the validation.
            var @operator = rule.PropertyCondition != null ? OperatorsFactory.GetOperator(rule.PropertyCondition.Operator) : default(Operator);
            Logger.Trace("Operator for validation on object {Obj}, version {ObjVer}, is {Operator}.", src.TryGetObjIDString(), src.TryGetObjVerString(), @operator);

            // Perform the validate check!
            return @operator != null ? @operator.Compare(actualValue, expectedValue) : true;
        }

        /// <summary>
        /// Any failure while reading the property returns null, which the caller treats as an empty
        /// value.
        /// </summary>
        private TypedValue FetchActualPropertyValueForValidation(PropertyValidationRule rule, ObjVerEx validateOn)
        {
            if (rule == null || validateOn == null)
                return null;

            try
            {
                return validateOn.GetProperty(rule.PropertyCondition?.Property)?.TypedValue;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike reading the actual value, a failure here is wrapped in a ValidationRuleException.
        /// That exception reaches ValidateObject's catch and becomes an "Unable to validate
        /// condition" message.
        /// </summary>
        private TypedValue FetchExpectedPropertyValueForValidation(PropertyValidationRule rule, ObjVerEx validateOn)
        {
            if (rule == null || validateOn == null)
                return null;

            try
            {
                return rule.PropertyCondition?.CreateTypedValue(validateOn);
            }
            catch (Exception ex)
            {
                throw new ValidationRuleException("Unable to fetch expected value of property for validation.", ex);
            }
        }

        /// <summary>
        /// A static logger shared by all instances and used by every method here.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
