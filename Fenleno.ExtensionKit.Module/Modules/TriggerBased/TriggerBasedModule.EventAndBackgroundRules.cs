/*
 * Runs a module's matched trigger rules either inside the vault event handler or by queueing them
 * as background tasks. ExecuteEventHandlerRules chooses by event type. At
 * BeforeCheckInChangesFinalize it writes a marker into named value storage under the transaction
 * ID and runs the rules. At AfterCreateNewObjectFinalize it runs them only while that marker
 * exists, then deletes it. ExecuteInBackground splits matched rules by execution mode and queues
 * at most one task per mode, carrying the object ID, module key and rule names with match types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased;

public abstract partial class TriggerBasedModule<C, G, R, A>
    : BaseModule<C, A>,
    ITriggerBasedModule,
    IEKModule
    where C : TriggerBasedModuleConfig<G, R, A>
    where G : RuleGroup<R>
    where R : TriggerBasedRule
    where A : AdvancedModuleSettings, new()
{

    /// <summary>
    /// Call method in case EventHandler execution is supported.
    /// </summary>
    protected void ExecuteEventHandlerRules(ObjVerEx source, int currentUserID, string transactionID, MFEventHandlerType eventType, List<(R, TriggerMatchType triggerType)> eventHandlerRules)
    {

        // Event handler rules
        if (eventHandlerRules.Any() && eventType == MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize)
        {

            //Persist the rules into NVS
            foreach (var rule in eventHandlerRules)
            {
                // The record holds the rule name, how its trigger matched and the UTC time it was
                // written.
                var stateRecord = new EventHandlerNvsValue(
                    ruleName: rule.Item1.Name,
                    matchType: rule.triggerType,
                    timestamp: DateTime.UtcNow
                );

                // Every pass writes under the same transactionID key, so with two matched rules
                // the stored value ends up as the second rule's record; only the key's presence is
                // read later.
                NamedValueStorageOperations.TrySetValueToNVS(source.Vault, transactionID, JsonConvert.SerializeObject(stateRecord), "Fenleno.ExtensionKit.VAF.VaultApplication.EventHandlerTransactions", MFNamedValueType.MFModifiableNoExternal);
            }

            // For this module key the marker is still written but the rules are not run at this
            // event.
            if (Key == "ExcelIntegration")
            {
                return;
            }

            // The early return keeps this event from reaching the branches below.
            ExecuteInEventHandler(source, eventHandlerRules, currentUserID, eventType);
            return;
        }

        if (eventHandlerRules.Any() == true && eventType == MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)
        {
            // The marker exists only if BeforeCheckInChangesFinalize for the same transaction
            // already ran here, so the rules run at this event only after that earlier stage.
            if (NamedValueStorageOperations.GetValueFromNVS(source.Vault, transactionID, "Fenleno.ExtensionKit.VAF.VaultApplication.EventHandlerTransactions", MFNamedValueType.MFModifiableNoExternal) != null)
            {
                // Refreshing reloads the object so the rules see the state as it stands after
                // creation.
                source.Refresh();

                ExecuteInEventHandler(source, eventHandlerRules, currentUserID, eventType);

                // The marker is removed after the run, so a later event with the same transaction
                // ID will not find it.
                NamedValueStorageOperations.RemoveValueFromNVS(source.Vault, transactionID, "Fenleno.ExtensionKit.VAF.VaultApplication.EventHandlerTransactions", MFNamedValueType.MFModifiableNoExternal);
            }
        }
        else if (eventHandlerRules.Any() == false)
        {
            // No rules to execute, skipping the event
        }
        else if (eventType == MFEventHandlerType.MFEventHandlerAfterCheckInChanges)
        {
            // Unlike the fallback branch below, this event runs the rules without refreshing the
            // object first.
            ExecuteInEventHandler(source, eventHandlerRules, currentUserID, eventType);
        }
        else
        {
            // Every other event type with rules refreshes the object before running them.
            source.Refresh();
            ExecuteInEventHandler(source, eventHandlerRules, currentUserID, eventType);
        }
    }



    /// <summary>
    /// Queue background rules as tasks
    /// </summary>
    /// <param name="source"></param>
    /// <param name="eventType"></param>
    protected virtual void ExecuteInBackground(ObjVerEx source, List<(R, TriggerMatchType triggerType)> matchedRules, MFEventHandlerType eventType)
    {

        // Rules with a null rule object or any other execution mode are left out of both queued
        // tasks.
        var backgroundRules = matchedRules.Where(r => r.Item1?.ExecutionMode == ExecutionMode.BackgroundTransaction).ToList();

        Log.Trace("There are {RuleCnt} transactional background rules to execute on source {Obj}: {Rules}.",
            backgroundRules.Count,
            source?.TryGetObjIDString(),
            backgroundRules.Select(r => r.Item1?.Name)
        );

        if (backgroundRules.Any() && eventType == MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize)
        {
            // If TaskManager is null no task is added and taskId is null, though the trace below
            // is still written.
            var taskId = TaskManager?.AddTask(source?.Vault, QueueId, ExecuteRuleTransactionTaskType,
                new ExecuteRuleTaskDirective(source?.ObjVer?.ObjID, Key, backgroundRules.Select(r => (r.Item1?.Name, r.Item2)))
            );

            Log.Trace("Queued {TaskType} task {TaskID} for background rules execution on object {Obj} in queue {TaskQueueId}.",
                ExecuteRuleTransactionTaskType,
                taskId,
                source.TryGetObjIDString(),
                QueueId
            );
        }

        // The second pass collects rules whose mode is Background, which go into a separate task
        // type from the transactional ones.
        var nonTransactionalBackgroundRules = matchedRules.Where(r => r.Item1?.ExecutionMode == ExecutionMode.Background).ToList();

        Log.Trace("There are {RuleCnt} non-transactional background rules to execute on source {Obj}: {Rules}.",
            nonTransactionalBackgroundRules.Count,
            source?.TryGetObjIDString(),
            nonTransactionalBackgroundRules.Select(r => r.Item1?.Name)
        );

        // As with the transactional task, rules matched at any other event type are logged but
        // never queued.
        if (nonTransactionalBackgroundRules.Any() && eventType == MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize)
        {
            var nonTransactionalTaskId = TaskManager?.AddTask(source?.Vault, QueueId, ExecuteRuleNoTransactionTaskType,
                new ExecuteRuleTaskDirective(source?.ObjVer?.ObjID, Key, nonTransactionalBackgroundRules.Select(r => (r.Item1?.Name, r.Item2)))
            );

            Log.Trace("Queued {TaskType} task {TaskID} for non-transactional background rules execution on object {Obj} in queue {TaskQueueId}.",
                ExecuteRuleNoTransactionTaskType,
                nonTransactionalTaskId,
                source.TryGetObjIDString(),
                QueueId
            );
        }
    }
}
