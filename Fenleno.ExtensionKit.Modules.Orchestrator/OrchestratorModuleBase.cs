/*
 * Runs configured orchestrator rules when a trigger fires on an object. Each matched rule checks
 * its conditions, then runs either its ExecuteWhenConditionsTrue or its ExecuteWhenConditionsFalse
 * list of entries. Each entry names another module by key and one of that module's rules by alias.
 * Subclasses supply the property-based, trigger-based and file-based modules that entries can
 * reach. EventHandler runs event-handler-mode rules at once and passes every matched rule to
 * ExecuteInBackground, while ExecuteRule resolves and dispatches entries, with each entry's
 * OnError deciding whether a failure stops the rest.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Module.Modules.FileBased;
using Fenleno.ExtensionKit.Module.Modules.PropertyBased;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Modules.Orchestrator.Config;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.Orchestrator
{
  /// <summary>
  /// Trigger-based module whose rules are OrchestratorRule&lt;OR&gt;; OR is the per-entry config
  /// type, derived from OrchestratedRuleBase, which supplies the RuleModule, RuleAlias, OnError and
  /// GetSources members used below.
  /// </summary>
  public abstract class OrchestratorModuleBase<OR> : Module.Modules.TriggerBased.TriggerBasedModuleUnsafe<Modules.Orchestrator.Config.Configuration<OR>, Modules.Orchestrator.Config.OrchestratorRuleGroup<OR>, Modules.Orchestrator.Config.OrchestratorRule<OR>, Common.Config.Common.AdvancedModuleSettings> where OR : Config.OrchestratedRuleBase
  {
    /// <summary>
    /// Static, so the static execution helpers below can log through it as well as the instance
    /// methods.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// The three module sets are queried anew on every lookup during validation, resolution and
    /// execution, so each call should return the same modules with stable keys; an entry's
    /// RuleModule is matched against those keys.
    /// </summary>
    protected abstract IEnumerable<Module.Modules.TriggerBased.ITriggerBasedModule> GetTriggerBasedOrchestratedModules();

    /// <summary>
    /// GetRule checks this set first, so a key that also appears in another set resolves to the
    /// property-based module.
    /// </summary>
    protected abstract IEnumerable<Module.Modules.PropertyBased.IPropertyBasedModule> GetPropertyBasedOrchestratedModules();

    /// <summary>
    /// Modules from this set cannot run in event-handler mode; GetMatchedRules moves any
    /// event-handler rule that references one of them to Background.
    /// </summary>
    protected abstract IEnumerable<Module.Modules.FileBased.IFileBasedModule> GetFileBasedOrchestratedModules();

    public override ushort EventId => 8180;

    public override string Key => "Orchestrator";

    public override string Name => "Orchestrator";

    public override string Description => "Configure advanced rules orchestration.";


    /// <summary>
    /// All arguments go straight to the trigger-based base class; apart from the static logger this
    /// class keeps no state of its own.
    /// </summary>
    protected OrchestratorModuleBase(IApplicationLicense license, Modules.Orchestrator.Config.Configuration<OR> config, Common.Config.Environments.EnvironmentsConfiguration env, string vaultApplicationClassName, MFilesAPI.Vault permanentVault, MFiles.VAF.AppTasks.TaskManager taskManager)
      : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
    {

    }

    /// <summary>
    /// Called per vault event: matches the configured rules against the source, runs the
    /// event-handler-mode ones synchronously, and passes every matched rule, event-handler ones
    /// included, to ExecuteInBackground.
    /// </summary>
    public override void EventHandler(Vault permanentVault, Configuration<OR> config, IEnumerable<OrchestratorRule<OR>> ruleNames, ObjVerEx source, int currentUserID, string transactionID, MFEventHandlerType eventType)
    {
      // Every event type except the one with value 13 refreshes the source first, so matching sees
      // its current properties.
      if (eventType != (MFEventHandlerType)13)
      {
        source.Refresh();
      }

      var triggerBasedRules = ruleNames.FilterEventBasedRules();

      var matchedRules = GetMatchedRules(triggerBasedRules, source, transactionID, eventType);

      Logger.Trace("There are {RuleCnt} rules to execute on source {Obj}: {Rules}.", matchedRules.Count, source?.TryGetObjIDString(), matchedRules.Select(r => $"{r.Item1?.Name} (runs in {r.Item1?.ExecutionMode} mode)"));

      if (matchedRules.Any())
      {
        // Rules whose ExecutionMode is not EventHandler are not run here; only the list given to
        // ExecuteInBackground includes them.
        var eventHandlerAllowedRules = matchedRules.Where(r => r.Item1?.ExecutionMode == Common.Config.Common.ExecutionMode.EventHandler).ToList();
        Logger.Trace("There are {RuleCnt} event handler rules to execute on source {Obj}: {Rules}.", eventHandlerAllowedRules.Count, source?.TryGetObjIDString(), eventHandlerAllowedRules);

        if (eventHandlerAllowedRules.Any())
        {
          ExecuteEventHandlerRules(source, currentUserID, transactionID, eventType, eventHandlerAllowedRules);
        }

        // Receives the full matched list, not just the background rules, together with the match
        // type found for each rule.
        ExecuteInBackground(source, matchedRules, eventType);
      }
    }

    /// <summary>
    /// Pairs each rule with how it matched the source, drops rules that did not match, and forces
    /// Background mode on event-handler rules that reference a file-based module.
    /// </summary>
    private List<(OrchestratorRule<OR>, Common.Config.Common.TriggerMatchType)> GetMatchedRules(IEnumerable<Common.Config.Common.Rules.TriggerBasedRule> triggerBasedRules, ObjVerEx source, string transactionID, MFEventHandlerType eventType)
    {
      // The 'as' cast yields null for any rule that is not an OrchestratorRule<OR>, and a null
      // input sequence flows through the null-conditional chain to null, which becomes an empty
      // list below.
      var rules = triggerBasedRules?.Select(r => ((r as OrchestratorRule<OR>), SourceMatches(r, source, transactionID, eventType)))?.Where(t => t.Item2 != Common.Config.Common.TriggerMatchType.None)?.ToList();
      if (rules == null)
      {
        rules = new List<(OrchestratorRule<OR>, Common.Config.Common.TriggerMatchType)>();
      }

      var ret = new List<(OrchestratorRule<OR>, Common.Config.Common.TriggerMatchType)>();

      var fileBasedModules = GetFileBasedOrchestratedModules().ToList();
      foreach (var rule in rules)
      {
        var match = rule.Item1;
        var trigType = rule.Item2;

        // The check and the assignment use ExecutionModeConfig and change the rule object itself,
        // so the switch to Background persists on that configuration object after this call.
        if (match.ExecutionModeConfig == Common.Config.Common.ExecutionMode.EventHandler)
        {
          if (match.ContainsFileBased(fileBasedModules))
          {
            Logger.Warn("Rule {Name} contains a FileBased module rule(s) which requires it to be executed in Background", Name);
            match.ExecutionModeConfig = Common.Config.Common.ExecutionMode.Background;
          }
        }

        ret.Add((match, trigType));
      }

      return ret;
    }

    /// <summary>
    /// Adds to the base findings one finding for each orchestrated entry, in either branch list,
    /// that IsValid rejects; a null config, null rule or null branch list contributes nothing.
    /// </summary>
    public override IEnumerable<ValidationFinding> Validate(Configuration<OR> config)
    {
      var res = base.Validate(config)?.ToList() ?? new List<ValidationFinding>();

      var orchestratorRules = config?.Rules ?? new List<OrchestratorRule<OR>>();
      foreach (var rule in orchestratorRules)
      {
        if (rule != null)
        {
          foreach (var orchestratedRule in rule.ExecuteWhenConditionsTrue ?? new List<OR>())
          {
            if (!rule.IsValid(orchestratedRule, GetPropertyBasedOrchestratedModules(), GetTriggerBasedOrchestratedModules(), GetFileBasedOrchestratedModules(), out var validationFinding))
            {
              res.Add(validationFinding);
            }
          }

          foreach (var orchestratedRule in rule.ExecuteWhenConditionsFalse ?? new List<OR>())
          {
            if (!rule.IsValid(orchestratedRule, GetPropertyBasedOrchestratedModules(), GetTriggerBasedOrchestratedModules(), GetFileBasedOrchestratedModules(), out var validationFinding))
            {
              res.Add(validationFinding);
            }
          }
        }
      }

      return res;
    }

    /// <summary>
    /// Runs one orchestrator rule against the trigger object. Returns false when there is no
    /// trigger object or rule, the conditions are invalid or throw, or orchestration fails with an
    /// ordinary exception; returns true once orchestration completes, even if some entries failed
    /// under Continue.
    /// </summary>
    protected override bool ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearch, OrchestratorRule<OR> rule, Common.ExecutionContext executionContext, int currentUserID = -1)
    {
      // Pushed before the null check, so the scope may carry a null name; it is disposed when the
      // method returns.
      using var rulesScope = NLog.ScopeContext.PushProperty("Rules", new[] { rule?.Name });

      if (triggerObj == null || rule == null)
      {
        return false;
      }

      // Invalid conditions stop the rule before either branch runs, unlike conditions that
      // evaluate to false, which run the false branch.
      if (rule.Conditions != null && !rule.Conditions.Valid())
      {
        Logger.Warn("Rule contains invalid orchestration conditions.");
        return false;
      }

      bool conditionsMatched;
      try
      {
        // No conditions, or an empty set, counts as matched, so such a rule runs
        // ExecuteWhenConditionsTrue.
        conditionsMatched = rule.Conditions == null || !rule.Conditions.Any() || rule.Conditions.Matches(triggerObj, vaultSearch);

        Logger.Trace("Conditions matched on source object {Obj}, version {ObjVer}: {Match}.", triggerObj.TryGetObjIDString(), triggerObj.TryGetObjVerString(), conditionsMatched);
      }
      catch (Exception e)
      {
        // An exception while evaluating conditions also runs neither branch.
        Logger.Warn(e, "Error checking orchestrator conditions on source object {Obj}, version {ObjVer}.", triggerObj.TryGetObjIDString(), triggerObj.TryGetObjVerString());
        return false;
      }

      try
      {
        // Resolution errors from GetRule, such as an unknown module key or a duplicate alias,
        // surface here too, because entries are resolved while OrchestrateRules builds its list.
        OrchestrateRules(rule, conditionsMatched, triggerObj, vaultSearch, executionContext);
        return true;
      }
      catch (ValidationException)
      {
        // ValidationException is the only exception that leaves ExecuteRule; every other one is
        // logged and becomes false.
        throw;
      }
      catch (Exception e)
      {
        Logger.Warn(e, "Error orchestrating rules.");
        return false;
      }
    }

    /// <summary>
    /// Picks the branch list from conditionsMatched and runs it; a null rule or an empty or missing
    /// branch list returns without doing anything.
    /// </summary>
    private void OrchestrateRules(OrchestratorRule<OR> orchestratorRule, bool conditionsMatched, ObjVerEx source, ObjVerEx searchResult, Common.ExecutionContext executionContext)
    {
      if (orchestratorRule == null)
      {
        return;
      }

      var allRules = GetRules(orchestratorRule, conditionsMatched);                

      // ToList forces the lazy GetRules iterator, so every entry of the branch is resolved before
      // any entry executes; if one entry fails to resolve, none of them run.
      var rules = allRules?.ToList();
      if (rules == null || !rules.Any() || !rules.Any())
      {
        return;
      }

      ExecuteOrchestratedRules(orchestratorRule, source, searchResult, executionContext, rules);
    }

    /// <summary>
    /// Runs resolved entries in list order; a rethrow from any TryExecute call ends the loop and
    /// skips the remaining entries.
    /// </summary>
    private void ExecuteOrchestratedRules(OrchestratorRule<OR> orchestratorRule, ObjVerEx source, ObjVerEx searchResult, Common.ExecutionContext executionContext, List<(IEKModule, Common.Config.Common.Rules.Rule, OR)> rules)
    {
      foreach (var (module, rule, config) in rules)
      {
        // These scopes are declared inside the loop body, so they are disposed at the end of each
        // iteration and each entry logs with its own module and rule names.
        using var orchestratedByRuleScope = NLog.ScopeContext.PushProperty("OrchestratedByRule", orchestratorRule.Name);
        using var moduleKeyScope = NLog.ScopeContext.PushProperty("ModuleKey", module?.Key);
        using var moduleNameScope = NLog.ScopeContext.PushProperty("ModuleName", module?.Name);
        using var rulesScope = NLog.ScopeContext.PushProperty("Rules", new[] { rule.Name });

        // Just to be safe, refresh the objects (possibly multiple rule scripts are firing off, which might have modified the properties, vault object props, etc.).
        source?.Refresh();
        searchResult?.Refresh();

        // Process the found orchestrated rule.
        var propBasedModule = GetPropertyBasedOrchestratedModules()?.FirstOrDefault(m => m?.Key == module?.Key);
        var trigBasedModule = GetTriggerBasedOrchestratedModules().FirstOrDefault(m => m?.Key == module?.Key);
        var fileBasedModule = GetFileBasedOrchestratedModules().FirstOrDefault(m => m?.Key == module?.Key);

        TryExecutePropertyBasedOrchestratedRule(propBasedModule, rule, config, source, searchResult, executionContext);
        TryExecuteTriggerBasedOrchestratedRule(trigBasedModule, rule, config, source, searchResult, executionContext);
        TryExecuteFileBasedOrchestratedRule(fileBasedModule, rule, config, source, searchResult, executionContext);
      }
    }

    /// <summary>
    /// Runs one entry through a property-based module and applies OnError: under Continue the error
    /// is logged and the next entry proceeds, any other setting rethrows to
    /// ExecuteOrchestratedRules.
    /// </summary>
    private static void TryExecutePropertyBasedOrchestratedRule(Module.Modules.PropertyBased.IPropertyBasedModule propertyBasedModule, Common.Config.Common.Rules.Rule rule, OR config, ObjVerEx source, ObjVerEx searchResult, Common.ExecutionContext executionContext)
    {
      if (propertyBasedModule == null)
      {
        return;
      }

      try
      {
        ExecutePropertyBasedOrchestratedRule(config, propertyBasedModule, (Common.Config.Common.Rules.PropertyBasedRule)rule, source, searchResult, executionContext);
        // Because ExecutePropertyBasedOrchestratedRule swallows per-source failures under
        // Continue, this success line is also written when some sources failed.
        Logger.Info("Orchestration on object {Obj}, version {ObjVer}, executed orchestrated rule {OrchestratedRule}.", source?.TryGetObjIDString(), source?.TryGetObjVerString(), config.RuleAlias);
      }
      catch (Exception e)
      {
        Logger.Warn(e, "Orchestration on object {Obj}, version {ObjVer}, encountered an error in orchestrated rule {OrchestratedRule}.", source?.TryGetObjIDString(), source?.TryGetObjVerString(), config.RuleAlias);
        // This second Continue check covers exceptions thrown outside the per-source loop, such
        // as from GetSources; exceptions already rethrown from inside the loop reach this point
        // too.
        if (config.OnError != Common.Config.Common.Rules.ErrorHandlingBehaviour.Continue)
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Same as the property-based variant, except that a ValidationException is rethrown whatever
    /// OnError says.
    /// </summary>
    private static void TryExecuteTriggerBasedOrchestratedRule(Module.Modules.TriggerBased.ITriggerBasedModule trigBasedModule, Common.Config.Common.Rules.Rule rule, OR config, ObjVerEx source, ObjVerEx searchResult, Common.ExecutionContext executionContext)
    {
      if (trigBasedModule == null)
      {
        return;
      }

      try
      {
        ExecuteTriggerBasedOrchestratedRule(config, trigBasedModule, (Common.Config.Common.Rules.TriggerBasedRule)rule, source, searchResult, executionContext);
        Logger.Info("Orchestration on object {Obj}, version {ObjVer}, executed orchestrated rule {OrchestratedRule}.", source?.TryGetObjIDString(), source?.TryGetObjVerString(), config.RuleAlias);
      }
      catch (Exception e)
      {
        Logger.Warn(e, "Orchestration on object {Obj}, version {ObjVer}, encountered an error in orchestrated rule {OrchestratedRule}.", source?.TryGetObjIDString(), source?.TryGetObjVerString(), config.RuleAlias);
        if (e is ValidationException || config.OnError != Common.Config.Common.Rules.ErrorHandlingBehaviour.Continue)
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Same as the property-based variant; a ValidationException here follows OnError like any
    /// other exception.
    /// </summary>
    private static void TryExecuteFileBasedOrchestratedRule(Module.Modules.FileBased.IFileBasedModule fileBasedModule, Common.Config.Common.Rules.Rule rule, OR config, ObjVerEx source, ObjVerEx searchResult, Common.ExecutionContext executionContext)
    {
      if (fileBasedModule == null)
      {
        return;
      }

      try
      {
        ExecuteFileBasedOrchestratedRule(config, fileBasedModule, (Common.Config.Common.Rules.FileBasedRule)rule, source, searchResult, executionContext);
        Logger.Info("Orchestration on object {Obj}, version {ObjVer}, executed orchestrated rule {OrchestratedRule}.", source?.TryGetObjIDString(), source?.TryGetObjVerString(), config.RuleAlias);
      }
      catch (Exception e)
      {
        Logger.Warn(e, "Orchestration on object {Obj}, version {ObjVer}, encountered an error in orchestrated rule {OrchestratedRule}.", source?.TryGetObjIDString(), source?.TryGetObjVerString(), config.RuleAlias);
        if (config.OnError != Common.Config.Common.Rules.ErrorHandlingBehaviour.Continue)
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Lazy iterator, so nothing is resolved until the result is enumerated. A true
    /// conditionsMatched selects the true-branch list, otherwise the false-branch list; a null
    /// orchestrator rule or null list yields nothing.
    /// </summary>
    private IEnumerable<(IEKModule, Common.Config.Common.Rules.Rule, OR)> GetRules(OrchestratorRule<OR> orchestratorRule, bool conditionsMatched)
    {
      var rules = conditionsMatched 
        && orchestratorRule != null 
        ? orchestratorRule.ExecuteWhenConditionsTrue 
        : orchestratorRule?.ExecuteWhenConditionsFalse;

      if (rules == null)
      {
        rules = new List<OR>();
      }

      foreach (var rule in rules)
      {
        yield return GetRule(rule);
      }
    }

    /// <summary>
    /// Resolves one entry to its module, that module's rule with the matching alias, and the entry
    /// itself. Sets are tried property-based, then trigger-based, then file-based, so the first set
    /// holding the key wins.
    /// </summary>
    private (IEKModule, Common.Config.Common.Rules.Rule, OR) GetRule(OR ruleToExecute)
    {
      SanityRuleAndModuleCheck(ruleToExecute);

      var propBasedModule = GetPropertyBasedOrchestratedModules()?.FirstOrDefault(m => m?.Key == ruleToExecute.RuleModule);
      var trigBasedModule = GetTriggerBasedOrchestratedModules().FirstOrDefault(m => m?.Key == ruleToExecute.RuleModule);
      var fileBasedModule = GetFileBasedOrchestratedModules().FirstOrDefault(m => m?.Key == ruleToExecute.RuleModule);

      if (propBasedModule == null && trigBasedModule == null && fileBasedModule == null)
      {
        // Raised when RuleModule names a key that none of the three sets contains; ExecuteRule
        // logs it and returns false.
        throw new ArgumentOutOfRangeException($"Unrecognized rule module {ruleToExecute.RuleModule} set in config.");
      }

      if (TryGetPropertyBasedOrchestratedRule(propBasedModule, ruleToExecute, out var propertyBasedMatch))
      {
        return propertyBasedMatch;
      }

      if (TryGetTriggerBasedOrchestratedRule(trigBasedModule, ruleToExecute, out var triggerBasedMatch))
      {
        return triggerBasedMatch;
      }

      if (TryGetFileBasedOrchestratedRule(fileBasedModule, ruleToExecute, out var fileBasedMatch))
      {
        return fileBasedMatch;
      }

      return (null, null, default(OR));
    }

    /// <summary>
    /// Requires exactly one rule with the entry's alias. Example: alias found twice in the module
    /// throws ArgumentException, found zero times throws ArgumentOutOfRangeException; null rules
    /// never match because the alias was checked non-blank.
    /// </summary>
    private bool TryGetPropertyBasedOrchestratedRule(Module.Modules.PropertyBased.IPropertyBasedModule propModule, OR ruleToExecute, out (IEKModule,Common.Config.Common.Rules.Rule, OR) ret)
    {
      if (propModule != null)
      {
        var rules = propModule.GetOrchestratedRules()?.Where(r => r?.Alias == ruleToExecute.RuleAlias)?.ToList();
        if (rules == null || !rules.Any())
        {
          throw new ArgumentOutOfRangeException($"Unable to find orchestrated rule with alias {ruleToExecute.RuleAlias} in {ruleToExecute.RuleModule} module.");
        }

        if (rules.Count > 1)
        {
          throw new ArgumentException("RuleAlias", $"Multiple rules with alias {ruleToExecute.RuleAlias} exist in {ruleToExecute.RuleModule} module.");
        }

        ret = (propModule, rules.First(), ruleToExecute);
        return true;
      }

      ret = (null, null, default(OR));
      return false;
    }

    /// <summary>
    /// Same single-match rule as the property-based lookup, applied to the trigger-based module's
    /// orchestrated rules.
    /// </summary>
    private bool TryGetTriggerBasedOrchestratedRule(Module.Modules.TriggerBased.ITriggerBasedModule trigModule, OR ruleToExecute, out (IEKModule, Common.Config.Common.Rules.Rule, OR) ret)
    {
      if (trigModule != null)
      {
        var rules = trigModule.GetOrchestratedRules()?.Where(r => r?.Alias == ruleToExecute.RuleAlias)?.ToList();
        if (rules == null || !rules.Any())
        {
          throw new ArgumentOutOfRangeException($"Unable to find orchestrated rule with alias {ruleToExecute.RuleAlias} in {ruleToExecute.RuleModule} module.");
        }

        if (rules.Count > 1)
        {
          throw new ArgumentException("RuleAlias", $"Multiple rules with alias {ruleToExecute.RuleAlias} exist in {ruleToExecute.RuleModule} module.");
        }

        ret = (trigModule, rules.First(), ruleToExecute);
        return true;
      }

      ret = (null, null, default(OR));
      return false;
    }

    /// <summary>
    /// Same single-match rule again, applied to the file-based module's orchestrated rules.
    /// </summary>
    private bool TryGetFileBasedOrchestratedRule(Module.Modules.FileBased.IFileBasedModule fileBasedModule, OR ruleToExecute, out (IEKModule, Common.Config.Common.Rules.Rule, OR) ret)
    {
      if (fileBasedModule != null)
      {
        var rules = fileBasedModule.GetOrchestratedRules()?.Where(r => r?.Alias == ruleToExecute.RuleAlias)?.ToList();
        if (rules == null || !rules.Any())
        {
          throw new ArgumentOutOfRangeException($"Unable to find orchestrated rule with alias {ruleToExecute.RuleAlias} in {ruleToExecute.RuleModule} module.");
        }

        if (rules.Count > 1)
        {
          throw new ArgumentException("RuleAlias", $"Multiple rules with alias {ruleToExecute.RuleAlias} exist in {ruleToExecute.RuleModule} module.");
        }

        ret = (fileBasedModule, rules.First(), ruleToExecute);
        return true;
      }

      ret = (null, null, default(OR));
      return false;
    }

    /// <summary>
    /// Rejects an entry with a null, empty or whitespace RuleModule or RuleAlias before any module
    /// lookup; a null entry fails the first check.
    /// </summary>
    private static void SanityRuleAndModuleCheck(OR ruleToExecute)
    {
      var orRule = ruleToExecute as Modules.Orchestrator.Config.OrchestratedRuleBase;
      if (string.IsNullOrWhiteSpace(orRule?.RuleModule))
      {
        throw new ArgumentNullException("Orchestrated rule module " + (ruleToExecute as Modules.Orchestrator.Config.OrchestratedRuleBase)?.RuleModule + " not set in config.");
      }

      if (string.IsNullOrWhiteSpace(ruleToExecute.RuleAlias))
      {
        throw new ArgumentNullException("Orchestrated rule alias " + ruleToExecute.RuleAlias + " not set in config.");
      }
    }

    /// <summary>
    /// Runs a trigger-based module's rule once per source object the entry selects. Unlike the
    /// other two executors it uses the matched rule's own ObjectsRetrievalTimeout and passes a
    /// vault search result chosen from the trigger object instead of the current source.
    /// </summary>
    private static void ExecuteTriggerBasedOrchestratedRule(OR ruleToExecute, Module.Modules.TriggerBased.ITriggerBasedModule module, Common.Config.Common.Rules.TriggerBasedRule matchedRule, ObjVerEx source, ObjVerEx vaultSearch, Common.ExecutionContext executionContext)
    {
      if (ruleToExecute == null || module == null || matchedRule == null)
      {
        return;
      }

      var sources = ruleToExecute.GetSources(source, vaultSearch, matchedRule.ObjectsRetrievalTimeout) ?? new ObjVerEx[0];

      // Computed once from the original source before the loop, so every source object gets the
      // same search result.
      var selectedVaultSearch = GetSelectedVaultSearch(matchedRule, source);

      foreach (var src in sources)
      {
        try
        {
          var status = module.OrchestrateRule(matchedRule, src?.Vault, src, selectedVaultSearch, executionContext);
          if (status.OperationResult == Common.OperationExecution.OperationResult.Failed)
          {
            // Only the module keyed "Validator" turns a failed status with a message into
            // ValidationException, which ExecuteRule rethrows even under Continue. A failure
            // without a message, or from any other module, becomes OrchestratorException.
            if (module.Key == "Validator")
            {
              if (status.ErrorMessage != null)
              {
                throw new ValidationException(status.ErrorMessage);
              }
            }

            throw new OrchestratorException($"Rule '{matchedRule.Name}' execution failed.");
          }
        }
        catch (Exception e)
        {
          Logger.Warn(e, "Error executing rule on object {Obj}, version {ObjVer}.", src?.TryGetObjIDString(), src?.TryGetObjVerString());
          // With Continue the failure for this source object is logged and the loop continues
          // with the next source. Any other setting rethrows, which stops the remaining sources
          // and, unless bypassed again higher up, the remaining orchestrated rules; a
          // ValidationException is rethrown under every setting.
          if (e is ValidationException || ruleToExecute.OnError != Common.Config.Common.Rules.ErrorHandlingBehaviour.Continue)
          {
            throw;
          }
        }
      }
    }

    /// <summary>
    /// Runs a property-based module's rule once per source, passing each source object as both
    /// target and search argument, with a fixed GetSources timeout of 90. The module returns an
    /// OperationResult directly, and Failed becomes an OrchestratorException that OnError then
    /// handles.
    /// </summary>
    private static void ExecutePropertyBasedOrchestratedRule(OR ruleToExecute, Module.Modules.PropertyBased.IPropertyBasedModule module, Common.Config.Common.Rules.PropertyBasedRule matchedRule, ObjVerEx source, ObjVerEx vaultSearch, Common.ExecutionContext executionContext)
    {
      if (ruleToExecute == null || module == null || matchedRule == null)
      {
        return;
      }

      var sources = ruleToExecute.GetSources(source, vaultSearch, 90) ?? new ObjVerEx[0];
      foreach (var src in sources)
      {
        try
        {
          var status = module.OrchestrateRule(matchedRule, src?.Vault, src, src, executionContext);
          if (status == Common.OperationExecution.OperationResult.Failed)
          {
            throw new OrchestratorException($"Rule '{matchedRule.Name}' execution failed.");
          }
        }
        catch (Exception e)
        {
          Logger.Warn(e, "Error executing rule on object {Obj}, version {ObjVer}.", src?.TryGetObjIDString(), src?.TryGetObjVerString());
          if (ruleToExecute.OnError != Common.Config.Common.Rules.ErrorHandlingBehaviour.Continue)
          {
            throw;
          }
        }
      }
    }

    /// <summary>
    /// Same as the property-based executor, except each source object is refreshed before the
    /// module runs.
    /// </summary>
    private static void ExecuteFileBasedOrchestratedRule(OR ruleToExecute, Module.Modules.FileBased.IFileBasedModule module, Common.Config.Common.Rules.FileBasedRule matchedRule, ObjVerEx source, ObjVerEx vaultSearch, Common.ExecutionContext executionContext)
    {
      if (ruleToExecute == null || module == null || matchedRule == null)
      {
        return;
      }

      var sources = ruleToExecute.GetSources(source, vaultSearch, 90) ?? new ObjVerEx[0];
      foreach (var src in sources)
      {
        try
        {
          // Refreshed per source so the module works on the object's current version.
          src.Refresh();
          var status = module.OrchestrateRule(matchedRule, src?.Vault, src, src, executionContext);
          if (status == Common.OperationExecution.OperationResult.Failed)
          {
            throw new OrchestratorException($"Rule '{matchedRule.Name}' execution failed.");
          }
        }
        catch (Exception e)
        {
          Logger.Warn(e, "Error executing rule on object {Obj}, version {ObjVer}.", src?.TryGetObjIDString(), src?.TryGetObjVerString());
          if (ruleToExecute.OnError != Common.Config.Common.Rules.ErrorHandlingBehaviour.Continue)
          {
            throw;
          }
        }
      }
    }

    /// <summary>
    /// Returns the result of the first of the trigger rule's searches that matches, tried in order
    /// with the rule's sort and timeout; a rule without searches gives null.
    /// </summary>
    private static ObjVerEx GetSelectedVaultSearch(Common.Config.Common.Rules.TriggerBasedRule matchedRule, ObjVerEx source)
    {
      if (matchedRule?.Search != null && matchedRule.Search.Any())
      {
        ObjVerEx ret = null;

        foreach (var search in matchedRule.Search)
        {
          // Null searches are skipped. When no search matches, ret keeps whatever the last
          // evaluated search wrote to its out parameter.
          if (search != null && search.IsVaultSearchResultMatched(source, matchedRule.SearchSort, matchedRule.SearchTimeout, out ret))
          {
            break;
          }
        }

        return ret;
      }

      return null;
    }
  }
}
