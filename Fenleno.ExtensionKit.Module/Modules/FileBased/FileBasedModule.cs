/*
 * Runs configured file rules for vault objects, either inside the event handler or later through
 * background tasks. EventHandler filters the enabled rules whose source conditions match the
 * changed object, runs the EventHandler-mode rules at once, and queues one task per background
 * mode carrying the object ID, module Key and rule names. The task processors resolve those names
 * back to rules with the GetBackground…Rules methods and call ExecuteInBackground. Each run goes
 * through ExecuteRule, which picks data extraction or file actions and reports success. Subclasses
 * supply the per-action work through RunAction.
 */
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using System.Diagnostics.CodeAnalysis;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Logging;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Messages;
using Fenleno.ExtensionKit.Common.Extensions;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Common.Triggers;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using MFiles.VAF.Core;

namespace Fenleno.ExtensionKit.Module.Modules.FileBased
{
  public abstract partial class FileBasedModule<C, R, A> : BaseModule<C, A>, IFileBasedModule where C : FileBasedModuleConfig<R, A> where R : FileBasedRule
    where A : AdvancedModuleSettings, new()
  {
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Both background task types go to this one queue; the task type string below tells the
    /// processor whether to run the rules with or without a transaction.
    /// </summary>
    protected const string QueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.Rules";
    protected const string ExecuteRuleNoTransactionTaskType = "ExecuteRuleNoTransaction";
    protected const string ExecuteRuleTransactionTaskType = "ExecuteRuleTransaction";

    protected FileBasedModule(MFiles.VAF.IApplicationLicense license, C config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager)
      : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
    {
    }

    public override IEnumerable<ValidationFinding> Validate(C config)
    {
      // A null result from the base validation is replaced with an empty list so the name findings
      // can still be added.
      var result = base.Validate(config)?.ToList() ?? new List<ValidationFinding>();
      
      foreach (var f in ValidateRuleNamesUnique(config))
        result.Add(f);
      return result;
    }

    /// <summary>
    /// Yields one error per repeated occurrence, so names A, A, A give two errors. Rules with a
    /// null or empty name are skipped, and names are compared case-sensitively by the default
    /// string comparer.
    /// </summary>
    private IEnumerable<ValidationFinding> ValidateRuleNamesUnique(C config)
    {
      var seen = new HashSet<string>();
      foreach (var r in config?.Rules ?? new List<R>())
      {
        if (r is null || string.IsNullOrEmpty(r.Name)) continue;
        if (seen.Contains(r.Name))
          yield return new ValidationFinding(ValidationFindingType.Error, r.Name, $"Rule name '{r.Name}' is not unique in {Name} module.");
        seen.Add(r.Name);
      }
    }
    
    #region Rules
    
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
    public IEnumerable<R> GetConfiguredRules(ObjVerEx obj)
    {
      // A disabled module gives an empty list, but a missing config or rule list gives null, so
      // callers must handle both.
      if (!Enabled) return new List<R>();
      FileBasedModuleConfig<R, A> cfg = Config;
      if (cfg is null) return null;
      var rules = cfg.Rules;
      if (rules is null) return null;
      return rules.Where(r => r is not null);
    }

    /// <summary>
    /// Gets a list of the configured rules by their name.
    /// </summary>
    /// <param name="ruleNames">The list of names of the rules to return.</param>
    /// <returns>The list of rules matching the names.</returns>
    public IEnumerable<R> GetConfiguredRules(IEnumerable<string> ruleNames)
    {
      // Looks up each requested name in turn, so the result follows the order of ruleNames and a
      // name asked for twice returns its rule twice.
      if (!Enabled || ruleNames is null) return new List<R>();
      var rules = new List<R>();
      foreach (string ruleName in ruleNames)
      {
        FileBasedModuleConfig<R, A> cfg = Config;
        var ruleRecords = cfg?.Rules?
          .Where(r => r is not null && r.Name == ruleName);
        if (ruleRecords is null) continue;
        rules.AddRange(ruleRecords);
      }
      return rules;
    }
    public IEnumerable<R> GetRules(IEnumerable<string> ruleNames)
    {
      if (!(Enabled) || ruleNames is null) return new List<R>();
      FileBasedModuleConfig<R, A> cfg = Config;
      if (cfg is null) return null;
      if (cfg.Rules is null) return null;
      // Unlike the name-by-name overload, this keeps config order and returns each rule once,
      // however often its name is requested.
      return cfg.Rules.Where(r => r is not null && ruleNames.Contains(r.Name)).ToList();
    }

    public IEnumerable<FileBasedRule> GetBackgroundTransactionalRules(IEnumerable<(string, TriggerMatchType)> rules)
    {
      if (!Enabled || rules is null) return new List<FileBasedRule>();
      // Only the names are used; the TriggerMatchType half of each pair is dropped here.
      var ruleNames = rules.Select(r => r.Item1).ToList();
      var configured = GetRules(ruleNames);
      if (configured is null) return null;
      // Null from GetRules (no config) passes through as null; rules of the other modes are
      // filtered out.
      return configured.Where(r => r?.ExecutionMode == ExecutionMode.BackgroundTransaction);
    }

    public IEnumerable<FileBasedRule> GetBackgroundNonTransactionalRules(IEnumerable<(string, TriggerMatchType)> rules)
    {
      if (!Enabled || rules is null) return new List<FileBasedRule>();
      var ruleNames = rules.Select(r => r.Item1).ToList();
      var configured = GetRules(ruleNames);
      if (configured is null) return null;
      return configured.Where(r => r?.ExecutionMode == ExecutionMode.Background);
    }

    public IEnumerable<FileBasedRule> GetOrchestratedRules()
    {
      FileBasedModuleConfig<R, A> cfg = Config;
      // The rule list is copied before filtering, so the lazy result is not affected by later
      // changes to the config's list.
      var rules = Enabled ? cfg?.Rules?.ToList() : null;
      if (!Enabled || rules is null || !(rules.Any())) return new List<FileBasedRule>();
      return rules.Where(r =>
      {
        return r?.Trigger == Trigger.Orchestrated;
      });
    }

    /// <summary>
    /// Runs the rules queued by the event handler (IFileBasedModule; called by the task processors).
    /// </summary>
    public void ExecuteInBackground(ObjID objID, Vault vault, IEnumerable<FileBasedRule> rules)
    {
      if (!Enabled) return;
      ExecuteRules(rules, objID, vault);
    }

    /// <summary>
    /// Runs one rule for the orchestrator on the object it hands over.
    /// </summary>
    public Common.OperationExecution.OperationResult OrchestrateRule(FileBasedRule rule, Vault permanentVault, ObjVerEx triggerObj, ObjVerEx vaultSearchResult, Common.ExecutionContext executionContext)
    {
      // With a null permanent vault the rule runs against the vault of the trigger object.
      if (!Enabled || rule is null || triggerObj is null) return Common.OperationExecution.OperationResult.NotRun;
      ExecuteRule(rule, triggerObj.ObjID, permanentVault ?? triggerObj.Vault, out var isSuccess);
      return isSuccess ? Common.OperationExecution.OperationResult.Succeeded : Common.OperationExecution.OperationResult.Failed;
    }
    
    public virtual void EventHandler(Vault permanentVault, C config, IEnumerable<R> rules, ObjVerEx source, int currentUserID, string transactionID, MFEventHandlerType eventType)
    {
      // Objects with no previous version are not handled here.
      if (source is null || !Enabled || source.PreviousVersion is null) return;
      var deletedRules = rules.FilterEventBasedRules()?.Where(r => r is not null && r.Enabled && SourceMatches(r, source)).ToList();
      // EventHandler-mode rules run synchronously first; the queue calls then pick their own modes
      // from the same list, so each rule is run or queued at most once.
      ExecuteInEventHandler(source, deletedRules);
      // Every rule is tagged TriggerMatchType.Source because it matched on the changed object
      // itself.
      QueueNonTransactionalBgTasks(source, deletedRules.Select(r => (r, TriggerMatchType.Source)));
      QueueTransactionalBgTasks(source, deletedRules.Select(r => (r, TriggerMatchType.Source)));
    }

    private void QueueNonTransactionalBgTasks(ObjVerEx source, IEnumerable<(FileBasedRule, TriggerMatchType)> rules)
    {
      if (source is null) return;

      var transactionalRules = rules?.Where(r => r.Item1?.ExecutionMode == ExecutionMode.Background)?.ToList();
      if (transactionalRules is null) transactionalRules = new List<(FileBasedRule, TriggerMatchType)>();
      _logger.Trace("There are {RuleCnt} non-transactional background rules to execute on source {Obj}: {Rules}.", transactionalRules.Count, source.TryGetObjIDString(), transactionalRules.Select(r => r.Item1?.Name));
      if (!(transactionalRules.Any())) return;

      var taskManager = TaskManager;
      // All matching rules go into a single task; only their names and match types are stored, so
      // the processor must look the rules up again by name. With no TaskManager nothing is queued
      // and the task ID logged is null.
      var taskID = taskManager?.AddTask(source.Vault, QueueId, ExecuteRuleNoTransactionTaskType, new ExecuteRuleTaskDirective(source.ObjVer?.ObjID, Key, transactionalRules.Select(r => (r.Item1?.Name, r.Item2))));
      _logger.Trace("Queued {TaskType} task {TaskID} for non transactional background rules execution on object {Obj} in queue {TaskQueueId}.", ExecuteRuleNoTransactionTaskType, taskID, source.TryGetObjIDString(), QueueId);
    }

    private void QueueTransactionalBgTasks(ObjVerEx source, IEnumerable<(FileBasedRule, TriggerMatchType)> rules)
    {
      if (source is null) return;

      var transactionalRules = rules?.Where(r => r.Item1?.ExecutionMode == ExecutionMode.BackgroundTransaction)?.ToList();
      if (transactionalRules is null) transactionalRules = new List<(FileBasedRule, TriggerMatchType)>();
      _logger.Trace("There are {RuleCnt} transactional background rules to execute on source {Obj}: {Rules}.", transactionalRules.Count, source.TryGetObjIDString(), transactionalRules.Select(r => r.Item1?.Name));
      if (!(transactionalRules.Any())) return;

      var taskManager = TaskManager;
      // Same as the non-transactional queue, but with the transactional task type so the processor
      // runs these rules under a transaction.
      var taskID = taskManager?.AddTask(source.Vault, QueueId, ExecuteRuleTransactionTaskType, new ExecuteRuleTaskDirective(source.ObjVer?.ObjID, Key, transactionalRules.Select(r => (r.Item1?.Name, r.Item2))));
      _logger.Trace("Queued {TaskType} task {TaskID} for transactional background rules execution on object {Obj} in queue {TaskQueueId}.", ExecuteRuleTransactionTaskType, taskID, source.TryGetObjIDString(), QueueId);
    }

    /// <summary>
    /// Checks the source conditions for the rules and executes the rule file actions.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
    private void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<FileBasedRule> rules)
    {
      if (obj is null  || !Enabled || rules is null) return;
      // Only EventHandler-mode rules run here; background modes are left for the queued tasks.
      var foregroundRules = rules?.Where(r => r?.ExecutionMode == ExecutionMode.EventHandler)?.ToList();
      if (!(foregroundRules?.Any() ?? false)) return;
      ExecuteRules(foregroundRules, obj.ObjID, obj.Vault);
    }

    /// <summary>
    /// Executes the rules on the trigger source object and logs any error.
    /// </summary>
    private void ExecuteRules(IEnumerable<FileBasedRule> rules, ObjID triggerSource, Vault vault)
    {
      var ruleRecords = rules?.ToList();

      if (ruleRecords is null || triggerSource is null) return;
      
      // One try surrounds the whole loop, so an exception from one rule stops the remaining rules
      // of this batch; it is logged as a warning and not rethrown.
      try
      {
        foreach (var r in ruleRecords)
          ExecuteRule(r, triggerSource, vault, out var _);
      }
      catch (Exception ex)
      {
        _logger.Warn(ex, "Error executing rules on object {Obj}.", triggerSource.TryGetObjIDString());
      }
    }

    private void ExecuteRule(FileBasedRule rule, ObjID triggerSource, Vault vault, out bool isSuccess)
    {
      // These scope properties tag every log entry written while the rule runs and are removed
      // when the method exits.
      using var moduleNameScope = ScopeContext.PushProperty("ModuleName", Name);
      using var ruleScope = ScopeContext.PushProperty("Rules", new string[] { rule?.Name });
      using var businessCriticalScope = ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);
      using var operation = new Operation(_logger, $"Executing rule file actions for object {triggerSource.TryGetObjIDString()}.", LogLevel.Debug, LogLevel.Trace);

      // Extract mode runs the rule's data extraction; any other mode runs its file actions, with a
      // null action list treated as empty. The trigger object is passed both as the object and as
      // the only entry of the object list.
      isSuccess = rule?.XmlOperationMode == Common.Config.Common.Enums.XmlOperationMode.Extract
        ? ExecuteDataExtraction(rule, rule.DataExtraction, triggerSource, vault, new List<ObjID> { triggerSource }, null, null)
        : RunActions(rule, (rule?.FileActions ?? new FileActionConfig[] {}).ToList(), triggerSource, vault, new List<ObjID> { triggerSource }, null, null);
      // Reached only when the chosen path returns without throwing.
      operation?.Complete();
    }
    
    /// <summary>
    /// Runs one file action of a rule on the given object; implemented by each concrete module.
    /// </summary>
    protected abstract bool RunAction(FileBasedRule rule, FileActionConfig action, ObjID objID, Vault vault);
    #endregion Privates

    #region Utils

    protected static ObjID GetTargetObject(ObjID sourceObjID, CopyModeExt? copyMode, TargetObject targetObject, Vault vault, int timeout)
    {
      if (sourceObjID is null || targetObject is null) return null;

      // Copy mode SourceObject returns the source as it is, without any vault query.
      if (copyMode == CopyModeExt.SourceObject) return sourceObjID;
      var ovr = vault.ObjectOperations?.GetLatestObjVerEx(sourceObjID, false, false, false);
      var candidates = Fenleno.ExtensionKit.Common.Integrations.TargetSearch.GetTargets(new ObjVerEx(vault, ovr), targetObject, timeout);
      if (candidates is null) return null;
      // The first search result that passes the target's filter conditions wins; if the search
      // returns null or nothing passes, the result is null.
      return candidates
        .Where(targetObject.MatchesFilterConditions)
        .Select(t => t.ObjID)
        .FirstOrDefault();
    }
    
    #endregion Utils

    private bool SourceMatches(FileBasedRule rule, ObjVerEx source)
    {
      if (rule is null || !rule.Enabled || source is null) return false;
      using var ruleScope = ScopeContext.PushProperty("Rules", new string[] { rule?.Name });
      using var businessCriticalScope = ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);
      using var moduleNameScope = ScopeContext.PushProperty("ModuleName", Name);
      // first match source
      _logger.Trace("Checking if object {Obj}, version {ObjVer}, matches rule source conditions", source.TryGetObjIDString(), source.TryGetObjVerString());
      try
      {
        // A rule whose trigger cannot be created counts as not matching.
        var triggerBased = TriggersFactory.CreateTrigger(rule);
        return triggerBased is not null && triggerBased.MatchesSource(rule, source);
      }
      catch (Exception ex)
      {
        // Any error while matching is logged only at trace level and treated as no match, so that
        // rule just doesn't run for this event.
        _logger.Trace(ex, "Error checking source for rule.");
        return false;
      }

    }

  }
}
