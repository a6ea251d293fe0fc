/*
 * Applies a rule's pending property, file and permission changes to an object while an event is
 * being handled. CommitObjectPropertyChanges uses the module key and event type to decide whether
 * workflow and state properties may be written in place; if they may, the whole update goes to
 * CommitPropertiesOnObjectDirectly. Otherwise workflow-based properties are stripped from the
 * update and the rest is committed directly. For modules other than CopyProperties, after a new
 * object is created, a state change or removal is queued as a background task. The direct commit
 * checks the object out when needed and undoes that checkout if modifying fails.
 */
using MFilesAPI;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.Logging;
using Newtonsoft.Json;
using NLog;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Common.Exceptions.ModuleExceptions;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
	public abstract partial class TriggerBasedModule<C, G, R, A> : BaseModule<C, A>, ITriggerBasedModule
		where C : TriggerBasedModuleConfig<G, R, A>
		where G : RuleGroup<R>
		where R : TriggerBasedRule
		where A : AdvancedModuleSettings, new()
	{
		/// <summary>
		/// Commits the property changes on the object.
		/// </summary>
		/// <param name="rule">The state assignment rule.</param>
		/// <param name="obj">The object version.</param>
		/// <param name="update">The object update.</param>
		/// <param name="currUser">Session user.</param>
		/// <param name="eventType">Event type.</param>
		/// <param name="workflowChangesAllowed">Specifies whether workflow-based properties can change.</param>
		private void CommitObjectPropertyChanges(TriggerBasedRule rule, ObjVerEx obj, ObjectForUpdate update, int currUser,
			MFEventHandlerType eventType, bool workflowChangesAllowed = true)
		{
			if (obj == null)
				return;

			if (rule == null)
				return;

			// The unfiltered lists are copied here because the update's lists are replaced by
			// filtered ones below, and the workflow and state values must still be found
			// afterwards. A null list becomes an empty one.
			var workflowPropertyChanges = update.UpdatedProperties?.ToList() ?? new List<PropertyValue>();
			var workflowPropertyRemovals = update.RemovedProperties?.ToList() ?? new List<PropertyValue>();

			// CopyProperties allows workflow changes before check-in finalize and before create
			// finalize, while other modules allow them only before create finalize. Any other
			// event keeps the caller's value.
			if (Key == @"CopyProperties")
			{
				switch (eventType)
				{
					case MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize:
					case MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize:
						workflowChangesAllowed = true;
						break;
				}
			}
			else
			{
				if (eventType == MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize)
					workflowChangesAllowed = true;
			}

			// Returning here means no background task is queued on this path.
			if (workflowChangesAllowed)
			{
				CommitPropertiesOnObjectDirectly(rule, obj, currUser, update);
				return;
			}

			// For example, an update holding a state and a title keeps only the title.
			update.UpdatedProperties = workflowPropertyChanges.Where(p => !MFilesHelpers.IsWorkflowBasedProperty(p)).ToList();
			update.RemovedProperties = workflowPropertyRemovals.Where(p => !MFilesHelpers.IsWorkflowBasedProperty(p)).ToList();

			// Any remaining property, removal, file or permission change triggers a direct commit
			// in this path.
			if (update.UpdatedProperties.Any() ||
				update.RemovedProperties.Any() ||
				update.FilesForUpdate.Any() ||
				update.FilesToAdd.Any() ||
				update.UpdatedAcl != null)
				CommitPropertiesOnObjectDirectly(rule, obj, currUser, update);

			if (Key != @"CopyProperties")
			{
				// A state property is preferred over a workflow property, and only the first match
				// is used.
				var workflowChanges = workflowPropertyChanges.FirstOrDefault(p => MFilesHelpers.IsStateProperty(p)) ??
										   workflowPropertyChanges.FirstOrDefault(p => MFilesHelpers.IsWorkflowProperty(p));
				// The task is queued only after a new object is created; on other events the
				// stripped workflow values are not applied by this method.
				if (workflowChanges != null && eventType == MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)
				{
					// If TaskManager is null, taskID is null and the trace is still written.
					var taskID = TaskManager?.AddTask(obj.Vault, QueueId, ChangeStateRuleName, new ChangeStateInRuleTaskDirective(obj.ObjVer?.ObjID, workflowChanges, obj.Vault, Key, rule.Name));
					Log.Trace(@"Queued {TaskType} task {TaskID} for background state change on object {Obj} in queue {TaskQueueId}.", ChangeStateRuleName, taskID, obj.TryGetObjIDString(), QueueId);
				}
				
				var workflowRemovals = workflowPropertyRemovals.FirstOrDefault(p => MFilesHelpers.IsStateProperty(p)) ??
										   workflowPropertyRemovals.FirstOrDefault(p => MFilesHelpers.IsWorkflowProperty(p));
				// A removal task can be queued alongside a state-change task; this return only
				// skips the removal.
				if (workflowRemovals == null || eventType != MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)
					return;

				var removeStateTaskID = TaskManager?.AddTask(obj.Vault, QueueId, RemoveStateRuleName, new RemoveStateInRuleTaskDirective(obj.ObjVer?.ObjID, Key, rule.Name));
				Log.Trace(@"Queued {TaskType} task {TaskID} for background state removal on object {Obj} in queue {TaskQueueId}.", RemoveStateRuleName, removeStateTaskID, obj.TryGetObjIDString(), QueueId);
			}
		}

		/// <summary>
		/// Commits the property changes to the objVer.
		/// </summary>
		/// <param name="rule">The rule.</param>
		/// <param name="obj">The object.</param>
		/// <param name="currUser">The session user.</param>
		/// <param name="update">The object update.</param>
		private void CommitPropertiesOnObjectDirectly(TriggerBasedRule rule, ObjVerEx obj, int currUser, ObjectForUpdate update)
		{
			if (obj == null || rule == null)
				return;

			// With nothing to write no checkout happens. An UpdatedAcl whose Acl is null counts as
			// no change here.
			if (!update.UpdatedProperties.Any() &&
				!update.RemovedProperties.Any() &&
				!update.FilesForUpdate.Any() &&
				!update.FilesToAdd.Any() &&
				update.UpdatedAcl?.Acl == null)
				return;

			var checkoutWasRequired = false;
			try
			{
				// The result records whether this call performed the checkout, and it is passed on
				// to ModifyObject.
				checkoutWasRequired = obj.StartRequireCheckedOut();
				ModifyObject(rule, obj, currUser, update, checkoutWasRequired);
			}
			catch (Exception e)
			{
				// Only a checkout started here is undone. A failure while undoing is logged so
				// that the original error is still wrapped and thrown.
				if (checkoutWasRequired)
				{
					try
					{
						obj.ForceUndoCheckout();
					}
					catch (Exception ex)
					{
						Log.Warn(ex, @"Error undoing checkout of object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
					}
				}

				throw new TriggerBasedModuleException(@"Error updating properties on object " + obj.TryGetObjVerString() + @".", e);
			}
		}
	}
}
