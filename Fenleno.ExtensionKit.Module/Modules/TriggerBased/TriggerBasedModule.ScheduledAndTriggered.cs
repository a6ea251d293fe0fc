/*
 * Validates rule aliases, starts auto-starting rules once configuration loads, disposes rule
 * handlers when the vault closes, and runs rules with retries and per-rule error handling. An
 * event-driven run first claims the recorded check-in finalize entry for the object version and
 * session, so that only one handler proceeds. It then applies the rule's auto starter and auto
 * stopper, executes through StartOperationWithRetry, and either logs or rethrows the failure
 * according to the rule. After a run that is not stopped and not rethrown, it calls
 * RemoveProcessRunning. Rule selection by type feeds both the scheduled classification and the
 * gathering of triggered objects.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.AdvancedSettings;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Events;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.Exceptions.BaseModuleErrors.TriggerBasedModuleErrors;
using Fenleno.ExtensionKit.Common.ExecutionInfo;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.OperationExecution;
using Fenleno.ExtensionKit.Common.Schedule;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Module.Modules.Base;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
    using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext; // inside the namespace so it wins over Fenleno.ExtensionKit.Module.ExecutionContext (older generation)
    public abstract partial class TriggerBasedModule<C, G, R, A> : BaseModule<C, A>, ITriggerBasedModule
        where C : TriggerBasedModuleConfig<G, R, A>
        where G : RuleGroup<R>
        where R : TriggerBasedRule
        where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Yields one Error finding for each rule whose alias repeats an earlier one. For aliases
        /// "a", "b", "a", "a" this gives two findings. A null config yields nothing, and null rules
        /// or rules with empty aliases are never compared.
        /// </summary>
        public override IEnumerable<ValidationFinding> ValidateConfiguration(C config)
        {
            HashSet<string> names = new HashSet<string>();
            foreach (R rule in config?.Rules ?? new List<R>())
            {
                // Null rules and empty aliases are skipped before the set is used, so they cannot
                // collide with each other.
                if (rule == null || string.IsNullOrEmpty(rule.Alias))
                {
                    continue;
                }
                else if (names.Contains(rule.Alias))
                {
                    yield return new ValidationFinding(ValidationFindingType.Error, rule.Name, $"Rule alias '{rule.Alias}' is not unique in {Name} module.");
                }
                names.Add(rule.Alias);
            }
        }

        /// <summary>
        /// Linear search that returns the first rule whose alias is ordinally equal to the
        /// argument. It returns null when no configuration is loaded or when no rule matches.
        /// </summary>
        protected Rule GetRuleByAlias(string ruleAlias)
        {
            if (Config == null)
            {
                return null;
            }
            foreach (R rule in Config.Rules)
            {
                if (rule.Alias == ruleAlias)
                {
                    return rule;
                }
            }
            return null;
        }

        /// <summary>
        /// Auto starters run here rather than earlier because the rules exist only after
        /// configuration is applied. Nothing starts while the configuration is invalid or the
        /// module is disabled.
        /// </summary>
        public override void OnConfigurationChanged()
        {
            //Rules are loaded now, so the module can be created and started only now!!
            if (IsValidConfiguration() && Enabled)
            {
                // Only rules whose starter reports IsAvailable are started. Each call gets a fresh
                // environment that carries the vault and this module's Id.
                foreach (Rule r in Config?.Rules.Where(t => t.RuleAutoStarter.IsAvailable))
                {
                    // Passes the module Id, as the per-execution start in
                    // ExecuteRuleAndCommitResult does.
                    r.RuleAutoStarter.StartModule(ExtensionKit.Common.Module.AutoStarterEnvironment.Create(Vault, this.Id));
                }
            }
        }

        /// <summary>
        /// The base shutdown runs first. Handler disposal is then skipped entirely when no
        /// configuration was ever loaded.
        /// </summary>
        public override void OnClosingVault()
        {
            base.OnClosingVault();

            if (Config == null)
            {
                return;
            }

            // Only TriggeredRule and TriggeredAndScheduledRule rules have their ExecutablesHandler
            // disposed here. Scheduled-only and director rules are not touched.
            foreach (R rule in GetRules(RULE_TYPE_TRIGGERED, RULE_TYPE_TRIGGERED_AND_SCHEDULED))
            {
                rule.ExecutablesHandler.Dispose();
            }
        }

        #region Rule lists

        /// <summary>
        /// Rule is not triggered by an event from the M-Files server, but it controls the flow of the execution.
        /// </summary>
        public const string RULE_TYPE_DIRECTOR = "DirectorRule";

        /// <summary>
        /// Rule is triggered by an event from M-Files server.
        /// </summary>
        public const string RULE_TYPE_TRIGGERED = "TriggeredRule";

        /// <summary>
        /// Rule is executed on schedule, that can be configured in the rule.
        /// </summary>
        public const string RULE_TYPE_SCHEDULED = "ScheduledRule";

        /// <summary>
        /// Rule is both event triggered and executed on schedule.
        /// </summary>
        public const string RULE_TYPE_TRIGGERED_AND_SCHEDULED = "TriggeredAndScheduledRule";

        /// <summary>
        /// Lazy filter: Config is read only when the result is enumerated, and rules come back in
        /// configuration order. Null or empty ruleTypes yields no rules.
        /// </summary>
        public IEnumerable<R> GetRules(params string[] ruleTypes)
        {
            IDictionary<string, bool> requestedTypes = new Dictionary<string, bool>();
            foreach (string ruleType in ruleTypes ?? new string[] { })
            {
                // Each type may be passed only once, because Dictionary.Add throws
                // ArgumentException on a repeated key.
                requestedTypes.Add(ruleType, true);
            }
            foreach (R r in Config?.Rules ?? new List<R>())
            {
                // Null rules are dropped. A rule matches only if GetRuleType returns exactly one
                // of the requested strings.
                if (r != null && requestedTypes.ContainsKey(r.GetRuleType()))
                {
                    yield return r;
                }
            }
        }

        #endregion Rule lists

        #region Generic execution time methods

        /// <summary>
        /// Event-driven execution for one context object. It runs the rule in a transaction with
        /// retries, then logs, swallows or rethrows a failure according to ErrorHandlingBehaviour.
        /// </summary>
        public void ExecuteRuleAndCommitResult(R rule, Vault v, ObjVerEx contextObject, ObjVerEx contextVaultObject, ExecutionContext executionContext)
        {
            // The guard covers a blank alias, a missing vault, a missing context object or a
            // missing execution context. Each case logs and returns without running the rule.
            if (string.IsNullOrWhiteSpace(rule.Alias) || v == null || contextObject == null || executionContext == null)
            {
                //Non-critical error. Configuration errors are handled by the validation.
                //This is a possible runtime error, log it to notify the admins.
                Logger?.LogError("Rule " + rule.Name + " can not be executed because the context ObjectVersion is not available.");
                return;
            }

            // The identity combines the login session ID with the object ID string. Together with
            // the version and event type, it forms the key under which the finalize entry was
            // recorded.
            string eventHandlerIdentity = Vault.LoginSessionID + " " + contextObject.ObjVer.ObjID.ConvertToString();

            Tuple<int?, MFEventHandlerType, string> key = new Tuple<int?, MFEventHandlerType, string>(contextObject.ObjVer.Version, MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize, eventHandlerIdentity);
            // The entry is looked up without waiting (TimeSpan.Zero). Only the caller whose
            // Unsubscribe succeeds continues. A false result reports the mismatch through the
            // process-running callback and exits without executing the rule.
            if (!MFilesHelpers.LastCheckInChangesFinalize.Find(key, TimeSpan.Zero).Unsubscribe(MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize))
            {
                DoProcessRunningCallback(t => t.AfterCheckInChangesFinalizeEventHandlerIdentityMismatch());
                return; //another execution of the event handler already ran, or another thread is running it, exit.
            }

            if (!((object)rule.RuleAutoStarter is null) && rule.RuleAutoStarter.IsAvailable)
            {
                // This code will automatically start rule if it should be automatically started,
                // before it is being executed (make sure it is started only once).
                // This will only be called for rule triggers and not scheduled rules.
                rule.RuleAutoStarter.StartModule(ExtensionKit.Common.Module.AutoStarterEnvironment.Create(Vault, this.Id));
            }

            // A stopper that returns true ends this run before execution, and the process-running
            // mark is removed. A stopper that returns false lets the rule run.
            if (!((object)rule.RuleAutoStopper is null) && rule.RuleAutoStopper.IsAvailable)
            {
                // This will check for rule auto stopper condition and stop the rule if needed, otherwise rule will be executed.
                // This will only be called for rule triggers and not scheduled rules.
                if (rule.RuleAutoStopper.StopModule(ExtensionKit.Common.Module.AutoStopperEnvironment.Create(Vault, this.Id, contextObject, contextVaultObject)))
                {
                    RemoveProcessRunning();
                    return;
                }
            }

            // Retries use the rule's RetryCount and RetryDelay. The returned result carries either
            // the final exception or the collected MAPI warnings.
            OperationResultObject result = this.StartOperationWithRetry(rule.RetryCount, rule.RetryDelay, () => ExecuteAndCommitInTransaction(rule, v, contextObject, contextVaultObject, executionContext));

            if (null != result.Exception)
            {
                ErrorHandlingBehaviour errorHandlingBehaviour = rule.ErrorHandlingBehaviour;

                switch (errorHandlingBehaviour)
                {
                    case ErrorHandlingBehaviour.Continue:
                        //Log and continue
                        if (rule.MapiErrorLogLevel == MapiErrorLogLevel.Error)
                        {
                            // With RetryCount 3 and source "S", the text reads: Executed handler
                            // "X", retrying 3 times resulted in an error: S, followed by the
                            // exception on a new line.
                            LogErrorFormat("Executed handler \"{0}\"{1} resulted in an error: {2}{3}", rule.Name, rule.RetryCount > 0 ? ", retrying " + rule.RetryCount + " times" : "", AppendSourceInfo(result), FormatException(result.Exception));
                        }
                        else
                        {
                            LogWarningFormat("Executed handler \"{0}\"{1} resulted in an error: {2}{3}", rule.Name, rule.RetryCount > 0 ? ", retrying " + rule.RetryCount + " times" : "", AppendSourceInfo(result), FormatException(result.Exception));
                        }
                        break;

                    case ErrorHandlingBehaviour.Stop:
                        //Log and rethrow
                        LogErrorFormat("Executed handler \"{0}\"{1} resulted in an error: {2}, {3}", rule.Name, rule.RetryCount > 0 ? ", retrying " + rule.RetryCount + " times" : "", result.Source, FormatException(result.Exception));
                        // The rethrow leaves the method before RemoveProcessRunning is reached.
                        throw result.Exception;

                    default:
                        // Any ErrorHandlingBehaviour value other than Continue or Stop throws a
                        // parameter-out-of-range exception.
                        throw ExceptionHelper.ParameterOutOfRangeException(nameof(errorHandlingBehaviour), errorHandlingBehaviour);
                }
            }
            else if (rule.MapiWarningLogLevel > 0)
            {
                foreach (MapiWarning mapiWarning in result.MapiWarnings)
                {
                    const string msg = "Executed handler \"{0}\" resulted in a warning: {1} ({2}, {3}).";
                    // A warning whose error code counts as an error is logged at its own LogLevel.
                    // Other warnings use the rule's configured level.
                    if (mapiWarning.ErrorCode.IsError())
                    {
                        LogLevelHelper.LogByLevel(Logger, mapiWarning.LogLevel, () => string.Format(msg, rule.Name, mapiWarning.Source, mapiWarning.WarningCode, mapiWarning.Description));
                    }
                    else
                    {
                        LogLevelHelper.LogByLevel(Logger, rule.MapiWarningLogLevel, () => string.Format(msg, rule.Name, mapiWarning.Source, mapiWarning.WarningCode, mapiWarning.Description));
                    }
                }
            }
            RemoveProcessRunning();
        }

        /// <summary>
        /// Context-free execution. Unlike ExecuteRuleAndCommitResult, it does no finalize-entry
        /// claim and no auto start or stop. Every warning is logged at the rule's configured level,
        /// whatever its error code.
        /// </summary>
        public void ExecuteAndCommitRule(R rule, Vault v, ExecutionContext executionContext)
        {
            if (string.IsNullOrWhiteSpace(rule.Alias) || v == null || executionContext == null)
            {
                //Non-critical error. Configuration errors are handled by the validation.
                //This is a possible runtime error, log it to notify the admins.
                Logger?.LogError("Rule " + rule.Name + " can not be executed.");
                return;
            }

            // The transaction overload called here takes only the rule and vault, so no context
            // object reaches the operation.
            OperationResultObject result = this.StartOperationWithRetry(rule.RetryCount, rule.RetryDelay, () => ExecuteAndCommitInTransaction(rule, v));

            if (null != result.Exception)
            {
                ErrorHandlingBehaviour errorHandlingBehaviour = rule.ErrorHandlingBehaviour;
                switch (errorHandlingBehaviour)
                {
                    case ErrorHandlingBehaviour.Continue:
                        //Log and continue
                        if (rule.MapiErrorLogLevel == MapiErrorLogLevel.Error)
                        {
                            LogErrorFormat("Executed handler \"{0}\"{1} resulted in an error: {2}{3}", rule.Name, rule.RetryCount > 0 ? ", retrying " + rule.RetryCount + " times" : "", AppendSourceInfo(result), FormatException(result.Exception));
                        }
                        else
                        {
                            LogWarningFormat("Executed handler \"{0}\"{1} resulted in an error: {2}{3}", rule.Name, rule.RetryCount > 0 ? ", retrying " + rule.RetryCount + " times" : "", AppendSourceInfo(result), FormatException(result.Exception));
                        }
                        break;

                    case ErrorHandlingBehaviour.Stop:
                        //Log and rethrow
                        LogErrorFormat("Executed handler \"{0}\"{1} resulted in an error: {2}{3}", rule.Name, rule.RetryCount > 0 ? ", retrying " + rule.RetryCount + " times" : "", AppendSourceInfo(result), FormatException(result.Exception));
                        throw result.Exception;

                    default:
                        throw ExceptionHelper.ParameterOutOfRangeException(nameof(errorHandlingBehaviour), errorHandlingBehaviour);
                }
            }
            else if (rule.MapiWarningLogLevel > 0)
            {
                foreach (MapiWarning mapiWarning in result.MapiWarnings)
                {
                    const string msg = "Executed handler \"{0}\" resulted in a warning: {1} ({2}, {3}).";
                    LogLevelHelper.LogByLevel(Logger, rule.MapiWarningLogLevel, () => string.Format(msg, rule.Name, mapiWarning.Source, mapiWarning.WarningCode, mapiWarning.Description));
                }
            }
            RemoveProcessRunning();
        }

        /// <summary>
        /// Returns ScheduledRule rules that have a schedule trigger and whose schedule search finds
        /// at least one object, followed by every TriggeredRule rule. The match type is computed
        /// per rule, but only the keys are yielded. All searches run on the first enumeration step.
        /// </summary>
        public IEnumerable<R> GetScheduledAndTriggeredRules()
        {
            IDictionary<R, TriggerMatchType> ruleMatchTypes = new Dictionary<R, TriggerMatchType>();
            foreach (R rule in GetRules(RULE_TYPE_SCHEDULED))
            {
                if (!(rule.ScheduleTriggerObj is null))
                {
                    // Each scheduled object is paired with a null second element, giving the same
                    // tuple shape that GetTriggeredObjects produces.
                    IEnumerable<(MFiles.VAF.Common.ObjVerEx, MFiles.VAF.Common.ObjVerEx)> objects = rule.ScheduleTriggerObj.Find(this.Vault, rule.ObjectsRetrievalTimeout).Select(o => (o, (MFiles.VAF.Common.ObjVerEx)null));
                    TriggerSourceObj triggerObj = rule.TriggerObj;
                    HashSet<MFiles.VAF.Common.ObjVerEx> foundObjects;
                    if (triggerObj is null)
                    {
                        foundObjects = null;
                    }
                    else
                    {
                        foundObjects = triggerObj.Find(Vault, rule.ObjectsRetrievalTimeout);
                    }

                    // A rule without a trigger source gets an empty set. Its scheduled objects can
                    // then only classify as ScheduledOnly when no type alias is set.
                    if (foundObjects is null)
                    {
                        foundObjects = new HashSet<MFiles.VAF.Common.ObjVerEx>();
                    }
                    {
                        HashSet<MFiles.VAF.Common.ObjVerEx> vaultObjects = foundObjects;
                        // Every branch breaks after adding, so only the first scheduled object
                        // decides the rule's match type, and each rule is added at most once. If
                        // the schedule search returns A and B and the trigger set is {A}, the rule
                        // is ScheduledAndTriggered; in the order B, A it is ScheduledOnly.
                        foreach (var input in objects)
                        {
                            MFiles.VAF.Common.ObjVerEx obj = input.Item1;
                            if (string.IsNullOrWhiteSpace(rule.ScheduledSelectedObjectTypeAlias))
                            {
                                if (vaultObjects.Contains(obj))
                                {
                                    ruleMatchTypes.Add(rule, TriggerMatchType.ScheduledAndTriggered);
                                    break;
                                }
                                else
                                {
                                    ruleMatchTypes.Add(rule, TriggerMatchType.ScheduledOnly);
                                    break;
                                }
                            }
                            else
                            {
                                const string queryCommandName = "Modules.TriggerBasedModule.ScheduledRules";
                                // With a type alias, the trigger set is filtered by a predicate
                                // that runs a short query command per candidate. The result is
                                // then checked for the first scheduled object.
                                var vaultObjectsToExecute = vaultObjects.FilterForMatchingVaultObject(Vault, input.Item1, input.Item2, null, (InnerMatchingItem) =>
                                {
                                    ResultCustomInfo customInfo = new ResultCustomInfo();
                                    customInfo.RuleName = rule.Name;
                                    customInfo.SourceObjectGuid = InnerMatchingItem.ObjVer.GetObjectGuid(Vault);

                                    // The command carries no protection override, and it targets
                                    // the candidate as "ObjID:Version".
                                    var executeShortCommandChanges = VaultModificationCommand.BuildNewShortCommand(Vault, queryCommandName, string.Empty, string.Empty, MFProtectionOverride.MFProtectionOverrideNone, string.Empty, InnerMatchingItem.ObjID.ConvertToString() + ":" + InnerMatchingItem.Version, this, customInfo);
                                    //execute the short command
                                    Vault.ExtensionMethods.ExecuteVaultExtensionMethod(Constants.QUERY_EXECUTOR_SHORT_COMMAND_NAME, executeShortCommandChanges);

                                    // The result is treated as no match when the command returns
                                    // no component or a result that is not a QueryResult.
                                    QueryResult queryResult = executeShortCommandChanges.ExecutionResult.GetResultComponent()?.ActualCommandResult as QueryResult;
                                    // A candidate matches only if some ShortCommandQueryResult
                                    // carries Custom equal to "RuleName:SourceObjectGuid". This
                                    // ties the reply to this rule and this source object.
                                    bool success = queryResult?.ActualQueryResult != null && queryResult.ActualQueryResult.Where(u => u is ShortCommandQueryResult t && t.Custom == customInfo.RuleName + ":" + customInfo.SourceObjectGuid).FirstOrDefault() is ShortCommandQueryResult;
                                    return success;
                                });
                                if (vaultObjectsToExecute.Contains(input.Item1))
                                {
                                    ruleMatchTypes.Add(rule, TriggerMatchType.ScheduledAndTriggered);
                                    break;
                                }
                                else
                                {
                                    ruleMatchTypes.Add(rule, TriggerMatchType.ScheduledOnly);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Triggered rules are added without any search. TriggeredAndScheduledRule rules are
            // not part of this list.
            foreach (R rule in GetRules(RULE_TYPE_TRIGGERED))
            {
                ruleMatchTypes.Add(rule, TriggerMatchType.Triggered);
            }

            foreach (var item in ruleMatchTypes)
            {
                yield return item.Key;
            }
        }

        /// <summary>
        /// Prefixes a newline so the exception text starts on its own line. The concatenation uses
        /// the exception's ToString, including its stack trace.
        /// </summary>
        public static string FormatException(Exception ex)
        {
            return Environment.NewLine + ex;
        }

        /// <summary>
        /// Returns "Source, " for a non-blank source, for example "Script, ", and otherwise an
        /// empty string. This keeps the log templates free of a dangling separator.
        /// </summary>
        public static string AppendSourceInfo(OperationResultObject result)
        {
            string source = result.Source;
            return string.IsNullOrWhiteSpace(source) ? string.Empty : source + ", ";
        }

        #endregion Generic execution time methods

        #region Rule related abstract methods


        #endregion Rule related abstract methods

        #region Gather objects from conditions filter/custom/query

        /// <summary>
        /// Lazy sequence of trigger-source objects that match the rule, each paired with the vault
        /// object found by VaultSearchMatches. It yields nothing when the module is disabled, the
        /// rule or vault is null, or the rule has no trigger source.
        /// </summary>
        public IEnumerable<(MFiles.VAF.Common.ObjVerEx, MFiles.VAF.Common.ObjVerEx)> GetTriggeredObjects(TriggerBasedRule rule, Vault vault, string eventName, MFEventHandlerType eventType)
        {
            if (!Enabled || rule == null || vault == null)
            {
                yield break; //module is not enabled or module does not have a rule specified or vault object is null.
            }
            TriggerSourceObj obj = rule.TriggerObj;
            HashSet<MFiles.VAF.Common.ObjVerEx> vaultObjects = obj?.Find(vault, rule.ObjectsRetrievalTimeout) ?? new HashSet<MFiles.VAF.Common.ObjVerEx>();
            foreach (MFiles.VAF.Common.ObjVerEx o in vaultObjects)
            {
                // Objects whose source match for this event name and type is Ignored are dropped
                // before the more specific vault search is attempted.
                if (SourceMatches(rule, o, eventName, eventType) == TriggerMatchType.Ignored)
                {
                    continue;
                }

                // An object that passed the source check is still skipped when no matching vault
                // object is found, so every yielded pair carries a search result.
                if (!VaultSearchMatches(rule, o, out MFiles.VAF.Common.ObjVerEx vaultObject))
                {
                    continue;
                }
                yield return (o, vaultObject);
            }
        }

        #endregion Gather objects from conditions filter/custom/query
    }
}
