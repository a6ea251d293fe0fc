/*
 * Moves an object to a target workflow state when any earlier version of it was last modified by
 * one of the users that `UserHelpers.GetUsers` returns for its current state. `ExecuteAction`
 * looks up the current and target states in the object's workflow and collects those users. It
 * then scans the history and, on a match, sets a version label, the new state and a version
 * comment, and saves them together. Every failed condition returns false, mostly with a verbose
 * log entry.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using Serilog;
using System.Linq;
using System.Collections.Generic;
using System;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Config;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Common;
using MFIdentifier = MFiles.VAF.Configuration.MFIdentifier;

namespace Fenleno.ExtensionKit.Modules.AutoStateTransition.AutoStateTransitionConditions
{
    public class AnyStateChangedByCondition : AutoStateTransitionCondition
    {
		public AnyStateChangedByCondition(Configuration config) : base(config) { }

		public override bool ExecuteAction(AutoStateTransitionRule rule, ObjVerEx objEx, int moveToState)
		{
			var objVer = objEx?.ObjVer;
			var vault = objEx?.Vault;
			// A null `objEx` also yields a null identifier, so this check returns false before
			// `objEx` is dereferenced.
			var wfIdentifier = objEx?.Workflow != null ? (MFIdentifier)objEx.Workflow : null;
			if (wfIdentifier == null)
			{
				return false;
			}
			var currentStateId = objEx.State;
			var nextStateId = moveToState;
			var stateAdmins = vault.WorkflowOperations.GetWorkflowAdmin(wfIdentifier).States?.Cast<StateAdmin>();
			var currentState = stateAdmins.FirstOrDefault(l => l.ID == currentStateId);
			var nextState = stateAdmins.FirstOrDefault(l => l.ID == nextStateId);
			var currentVersion = objEx.Version;
			bool isSameUser = false;
			var users = new HashSet<int>();

			// Fails when the current state or `moveToState` is not a state of this workflow.
			if (wfIdentifier == null || currentState == null || nextState == null)
			{
				return false;
			}

			if (currentState.ActionAssignToUser)
			{
				users = UserHelpers.GetUsers(vault, objEx, currentState);
			}
			else
			{
				Log.Verbose("Auto state transition rule doesn't satisfy conditions for action {Action} on object {Obj}, version {ObjVer}, there is no assigned user in current state {CurrentState}.", rule.AutoStateTransitionCondition.Value, objVer.TryGetObjIDString(), objVer.TryGetObjVerString(), currentState.Name);
				return false;
			}

			// A null history falls back to an empty list, so no user matches and the method
			// returns false.
			foreach (var historyItem in objEx?.History ?? new List<ObjVerEx>())
			{
				// Skips the current version so only earlier versions count; with versions 1–3 and
				// current 3, versions 1 and 2 are checked.
				if (historyItem.Version != currentVersion)
				{
					// The last-modified-by lookup item is compared against the collected user IDs.
					int prevUser = historyItem.GetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModifiedBy).Value.GetValueAsLookup().Item;
					if (users.Contains(prevUser))
					{
						isSameUser = true;
						break;
					}
				}
			}

			if (!isSameUser)
			{
				Log.Verbose("Auto state transition rule doesn't satisfy conditions for action {Action} on object {Obj}, version {ObjVer} in state {CurrentState}.", rule.AutoStateTransitionCondition.Value, objVer.TryGetObjIDString(), objVer.TryGetObjVerString(), currentState.Name);
				return false;
			}

			PropertyValue versionLabel = Common.Helpers.ObjectHelpers.CreateVersionLabel(objEx, "Triggered by Extension Kit");
			objEx.SetProperty(versionLabel);

			objEx.SetWorkflowState(wfIdentifier, nextStateId);
			PropertyValue versionComment = CreateVersionComment(objEx, currentState);
			objEx.SetProperty(versionComment);
			Log.Information("Auto state transition rule for action {Action} on object {Obj}, version {ObjVer} moved object to state {State}.", rule.AutoStateTransitionCondition.Value, objVer.TryGetObjIDString(), objVer.TryGetObjVerString(), nextState.Name);
			// The label, state and comment are saved in one call, after which the method reports
			// success.
			objEx.SaveProperties();
			return true;
		}
	}
}
