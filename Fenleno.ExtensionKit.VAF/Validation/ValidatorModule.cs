/*
 * Validates objects against configured rules during trigger-based events and blocks the operation
 * by throwing when a condition fails. ExecuteInEventHandler re-runs each rule's vault search and
 * calls ExecuteRule, which gathers messages through Validate, ValidateObject and ValidateProperty
 * and throws them as one exception. The handler catches each rule's exception and keeps going,
 * then throws one combined exception headed by the configured error message. Each property rule
 * compares the actual property value with an expected value built from its condition, using an
 * operator from OperatorsFactory. A missing rule, source object, target object, expected value or
 * operator counts as satisfied.
 */
using Serilog;
using SerilogTimings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fenleno.ExtensionKit.VAF.Common;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.Validation;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using MFilesAPI;
using Serilog.Context;
using Fenleno.ExtensionKit.VAF.Common.Operators;
using Fenleno.ExtensionKit.VAF.Config.Common;
using MFiles.VAF.Configuration;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.VAF.Common.Helpers;

namespace Fenleno.ExtensionKit.VAF.Validation
{
    public class ValidatorModule:TriggerBasedModule<Config.Validation.Configuration,ObjectValidationRule, Config.Common.AdvancedModuleSettings>
    {
        public override ushort EventId => 8020;
        public override string Key => "Validator";
        public override string Name => "Extended validation";
        public override string Description => "Define rules for extended object and property validation.";


        public ValidatorModule(MFiles.VAF.IApplicationLicense license, Config.Configuration config) : base(license, config)
        {
            // Replaces whatever commands the base class registered with only the domain refresh
            // command, provided the list exists.
            Commands?.Clear();
            Commands?.Add(RefreshDomainCommand);
        }
        public sealed override Config.Validation.Configuration GetConfigFromAppConfig(Config.Configuration appConfig)
        {
            if (appConfig is null)
                return null;
            return appConfig.Validation;
        }


        protected override void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<ObjectValidationRule> rules, int currentUserID)
        {
            if (!Enabled || obj is null || rules is null)
                return;

            // Materialised once so the emptiness check and the loop see the same rules.
            var rulesList = rules.ToList();


            if (!rulesList.Any())
                return;

            var operation = Operation.At(Serilog.Events.LogEventLevel.Debug)?.Begin("Executing {Module} event handler action for object {Obj}",Name, obj.UniqueObjectID())?.EnrichWith("ModuleName", Name);

            try
            {

                if (!Enabled)
                {
                    operation?.Complete();
                    return;
                }

                // Collects one message per failing rule, so a failure in one rule does not stop
                // the others from being checked.
                List<string> exceptions = new List<string>();
                try
                {
                    foreach (var r in rulesList)
                    {
                        using (LogContext.PushProperty("Rule", r?.Name))
                        using (LogContext.PushProperty("BusinessCritical", r?.BusinessCritical))
                            try
                            {
                                //need to search each time because properties may have been changed
                                if(!VaultSearchMatches(r,obj,out ObjVerEx searchResult))
                                    continue;
                                // ExecuteRule throws when the rule finds errors, and the catch
                                // below turns that exception into one collected message.
                                ExecuteRule(obj, searchResult, r, Common.ExecutionContext.Transactional,currentUserID);
                            }
                            catch (Exception ex)
                            {
                                // A null exception message adds a null entry, which becomes an
                                // empty line in the combined message.
                                exceptions.Add(ex?.Message?.Trim());
                            }
                    }
                }
                catch (Exception ex)
                {
                    // Only errors outside the per-rule catch end up here; they are logged, and
                    // messages already collected are still thrown below.
                    Log.Warning(ex, "Error in {Module} module on source object {Obj}.", Name, obj.UniqueObjectID());
                }

                if (exceptions.Any())
                {
                    StringBuilder sb = new StringBuilder();
                    // For example, ErrorMessage "Cannot save" with failing rules "A failed" and "B
                    // failed" gives "Cannot save", "A failed", "B failed" on separate lines.
                    if (!string.IsNullOrWhiteSpace(Config?.ErrorMessage))
                        sb.AppendLine(Config.ErrorMessage);
                    sb.AppendLine(string.Join(Environment.NewLine, exceptions));
                    throw new Exception(sb.ToString());
                }

            }
            finally
            {
                // Runs on every exit, including the early return and the thrown validation
                // exception.
                operation?.Dispose();
            }
        }

        protected override void ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, ObjectValidationRule rule, Common.ExecutionContext executionContext, int currentUserID = -1)
        {
            var validationErrors = Validate(triggerObj, vaultSearchResult, rule);

            // Guards against a null list so ThrowIfErrorsExist always receives a collection.
            if (validationErrors is null)
                validationErrors = new List<string>();

            ThrowIfErrorsExist(validationErrors);
        }

        public override void OnConfigUpdate(Vault vault, Config.Validation.Configuration oldConfig, Config.Validation.Configuration newConfig)
        {
            base.OnConfigUpdate(vault, oldConfig, newConfig);
            // Runs after the base update handling and empties the command list, so the refresh
            // command added in the constructor is no longer in it.
            Commands?.Clear();
        }

        private void ThrowIfErrorsExist(IEnumerable<string> validationErrors)
        {
            // A string array is used as it is, and any other non-null sequence is copied into an
            // array; null or empty input returns without throwing.
            var errors = validationErrors as string[];

            if (errors is null && !(validationErrors is string[]))
            {
                if (validationErrors != null)
                    errors = validationErrors.ToArray();
            }

            if (errors is null || !errors.Any())
                return;

            // Each error goes on its own line, so ["X is required", "Y is invalid"] becomes "X is
            // required" and "Y is invalid" separated by Environment.NewLine, with a trailing
            // newline.
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < errors.Length; i++)
            {
                var error = errors[i];
                sb.AppendLine(error);
            }

            throw new Exception(sb.ToString());
        }

        /// <summary>
        /// Returns an empty list for a null object or a null or disabled rule. If ValidateObject
        /// throws, the exception is logged and swallowed, and the rule then passes with no errors.
        /// </summary>
        private List<string> Validate(ObjVerEx obj, ObjVerEx searchResult, ObjectValidationRule rule)
        {
            List<string> validationErrors = new List<string>();

            using (LogContext.PushProperty("Rule", rule?.Name))
            using (LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                try
                {
                    if (obj is null)
                        return validationErrors;

                    if (rule is null || !rule.Enabled)
                        return validationErrors;

                    ValidateObject(rule, obj, searchResult, out List<string> errors);

                    if (errors != null)
                        if (errors.Any())
                            validationErrors.AddRange(errors);

                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Error validating rule on {Obj}.", obj is null ? null : obj.UniqueObjectID());
                }
            }

            return validationErrors;
        }

        /// <summary>
        /// Evaluates every non-null property rule and appends one message per failed condition. An
        /// exception from a single condition becomes an "Unable to validate" message, which
        /// includes the M-Files error text, so the remaining conditions are still checked.
        /// </summary>
        private void ValidateObject(ObjectValidationRule rule, ObjVerEx triggerSource, ObjVerEx vaultSearchResult, out List<string> validationErrors)
        {
            validationErrors = new List<string>();

            List<PropertyValidationRule> propertyValidationRules = rule?.PropertyValidationRules;

            if (propertyValidationRules is null)
                propertyValidationRules = new List<PropertyValidationRule>();

            foreach (var propertyValidationRule in propertyValidationRules)
            {
                if(propertyValidationRule is null)
                    continue;

                try
                {
                    // Only ValueFrom.VaultSearch reads from the search result; every other value
                    // reads from the object that fired the event.
                    ObjVerEx src = propertyValidationRule.ValueFrom == Fenleno.ExtensionKit.VAF.Config.Common.ValueFrom.VaultSearch ? vaultSearchResult : triggerSource;
                    if (!ValidateProperty(propertyValidationRule, src))
                    {
                        // A blank custom message falls back to the condition's name; otherwise
                        // placeholders in the custom text are expanded against the source object.
                        validationErrors.Add(String.IsNullOrWhiteSpace(propertyValidationRule.CustomErrorMessage) ? "Condition '" + propertyValidationRule.Name + "' is not satisfied."
                            : (src != null ? src.ExpandPlaceholderText(propertyValidationRule.CustomErrorMessage) : null));
                    }
                }
                catch (Exception ex)
                {
                    validationErrors.Add("Unable to validate condition '" + propertyValidationRule.Name + "'. " + OtherHelpers.MFilesErrorMessage(ex));
                }
            }
        }

        private bool ValidateProperty(PropertyValidationRule rule, ObjVerEx src)
        {
            // Starts as false, but each branch below assigns it, and most of them fall back to
            // satisfied.
            bool isSatisfied = false;

            using (LogContext.PushProperty("Rule", rule?.Name))
            using (LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (rule is null || !rule.Enabled)
                {
                    isSatisfied = true;
                }
                else if (src is null)
                {
                    isSatisfied = true;
                }
                else
                {
                    // The rule may redirect validation to another object reached from the source;
                    // a null result means there is nothing to check.
                    ObjVerEx validateOn = rule.FetchObjectToValidatePropertyOn(src);

                    if (validateOn is null)
                    {
                        isSatisfied = true;
                    }
                    else
                    {
                        var expected = FetchExpectedPropertyValueForValidation(rule, validateOn);
                        if (expected is null)
                        {
                            isSatisfied = true;
                            Log.Verbose("Unable to get expected value of property for validation using rule on object {obj}.", src.UniqueObjectID());
                        }
                        else
                        {
                            var actual = FetchActualPropertyValueForValidation(rule, validateOn);

                            if (actual is null)
                            {
                                Log.Verbose("Unable to fetch actual value of property for validation using rule on object {obj}.", src.UniqueObjectID());

                                // A missing actual value is replaced by a NULL of the expected
                                // value's data type, so the operator still compares values of the
                                // same type.
                                actual = new TypedValue();
                                actual.SetValueToNULL(expected.DataType);
                            }

                            // Without a property condition, or when the factory returns no
                            // operator, the check passes.
                            Operator @operator = rule.PropertyCondition is null ? null : OperatorsFactory.GetOperator(rule.PropertyCondition.ConditionType);

                            Log.Verbose("Operator for validation using rule on object {obj} is {Operator}.", src.UniqueObjectID(), @operator);

                            isSatisfied = @operator != null ? @operator.Compare(actual, expected) : true;
                        }
                    }
                }
            }

            return isSatisfied;
        }

        /// <summary>
        /// Any failure to read the property, including a missing property, yields null, which
        /// ValidateProperty treats as an empty value.
        /// </summary>
        private MFilesAPI.TypedValue FetchActualPropertyValueForValidation(PropertyValidationRule rule, ObjVerEx validateOn)
        {
            if (rule is null || validateOn is null)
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

        private MFilesAPI.TypedValue FetchExpectedPropertyValueForValidation(PropertyValidationRule rule, ObjVerEx validateOn)
        {
            if (rule is null || validateOn is null)
                return null;

            try
            {
                return rule.PropertyCondition?.CreateTypedValue(validateOn);
            }
            catch (Exception ex)
            {
                // Unlike the actual value, a failure here is rethrown wrapped, and ValidateObject
                // reports it as an "Unable to validate condition" message.
                throw new Exception("Unable to fetch expected value of property for validation.", ex);
            }
        }
    }
}
