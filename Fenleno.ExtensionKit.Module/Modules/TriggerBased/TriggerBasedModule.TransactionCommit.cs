/*
 * Runs a trigger-based rule through a vault extension method named "ExecuteAndCommit", and applies
 * the modifications a rule produced. The two ExecuteAndCommitInTransaction overloads wrap
 * RunExecuteAndCommitExtMethod, log the outcome and turn any exception into a Failed
 * OperationResultObject. The two-argument form is also run through Retry. CommitRuleModifications
 * walks a rule's uncommitted modifications and passes each one to CommitRuleModification, which
 * updates, creates and deletes objects in that order and reports their IDs as committed objects.
 * The rule's ErrorHandlingBehaviour decides whether a failing modification stops the walk or is
 * logged and skipped.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Logging;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Dynamic;
using Fenleno.ExtensionKit.Common.ExtensionMethods;
using Fenleno.ExtensionKit.Common.OperationExecution;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Common.Exceptions.ModuleExceptions;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.VAF.Helpers.Extensions;
using static System.FormattableString;
using Polly;

#nullable enable
namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
	using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext; // inside the namespace so it wins over Fenleno.ExtensionKit.Module.ExecutionContext (older generation)
	public abstract partial class TriggerBasedModule<C, G, R, A> : BaseModule<C, A>, ITriggerBasedModule, IEKModule
		where C : TriggerBasedModuleConfig<G, R, A>
		where G : RuleGroup<R>
		where R : TriggerBasedRule
		where A : AdvancedModuleSettings, new()
	{
		/// <summary>
		/// Executes an extension method on vault to modify rule source.
		/// </summary>
		/// <param name="rule">Rule.</param>
		/// <param name="permanentVault">Permanent vault connection.</param>
		/// <param name="source">Source object version.</param>
		/// <param name="searchResult">Query search result.</param>
		/// <param name="executionContext">Execution context.</param>
		/// <returns>Operation result.</returns>
		private OperationResultObject ExecuteAndCommitInTransaction(
			R rule, Vault permanentVault, ObjVerEx source, ObjVerEx? searchResult,
			ExecutionContext executionContext)
		{
			try
			{
				using var operation = new Operation(Log, $"Execution of rule for object {source?.TryGetObjIDString()}, version {source?.TryGetObjVerString()}", LogLevel.Debug, LogLevel.Trace);

				var operationResult = RunExecuteAndCommitExtMethod(rule, permanentVault, executionContext, out string? error, source, searchResult);
				// Any non-null error text throws here, even an empty one, and is caught below.
				// This overload therefore returns Failed where RunExecuteAndCommitExtMethod alone
				// would give NotRun: a null rule yields error string.Empty and ends as Failed with
				// an empty message.
				if (error is not null) throw new TriggerBasedModuleException(error);

				Log.Info("Rule execution for object {Obj}, version {ObjVer} {OperationResult}.", source?.TryGetObjIDString(), source?.TryGetObjVerString(), operationResult.OperationResult);
				operation?.Complete();
				return operationResult;
			}
			catch (Exception ex)
			{
				// Exceptions are logged as warnings and not rethrown, so the caller sees only the
				// message inside the Failed result.
				Log.Warn(ex, "Error executing rule on source {Obj}, version {ObjVer}.", source?.TryGetObjIDString(), source?.TryGetObjVerString());
				return new OperationResultObject(OperationResult.Failed, ex.Message);
			}
		}

		/// <summary>
		/// Executes an extension method on vault to modify rule source. Executes with retry, in the case the modification fails / user is logged out.
		/// </summary>
		/// <param name="rule">Rule.</param>
		/// <param name="permanentVault">Permanent vault connection.</param>
		/// <returns>Operation result.</returns>
		private OperationResultObject ExecuteAndCommitInTransactionWithRetry(
			R rule, Vault permanentVault
			)
		{
			// Retry is given the two-argument overload, which runs in the M-Files execution
			// context with no source or search result.
			return this.Retry<OperationResultObject>(null, () => this.ExecuteAndCommitInTransaction(rule, permanentVault));
		}
		private OperationResultObject ExecuteAndCommitInTransaction(
		R rule, Vault permanentVault)
		{
			try
			{
				using var operation = new Operation(Log, $"Rule execution", LogLevel.Debug, LogLevel.Trace);

				// Unlike the other overload, error text does not throw here. It is only logged
				// next to a Failed result, and the result is returned as is.
				var operationResult = RunExecuteAndCommitExtMethod(rule, permanentVault, ExecutionContext.MFiles, out string? error);
				if (operationResult?.OperationResult == OperationResult.Failed)
				{
					Log.Warn("Rule execution {RuleExecutionResult}. {RuleExecutionError}", operationResult, error);
				}
				else
				{
					Log.Info("Rule execution {RuleExecutionResult}.", operationResult);
				}

				// The operation is marked complete only on Succeeded, so Failed and NotRun outcomes are left
				// uncompleted when it is disposed.
				if (operationResult?.OperationResult == OperationResult.Succeeded)
					operation?.Complete();

				return operationResult;
			}
			catch (Exception ex)
			{
				Log.Warn(ex, $"Error executing rule.");
				return new OperationResultObject(OperationResult.Failed, ex.Message);
			}
		}

		private OperationResultObject RunExecuteAndCommitExtMethod(R rule, Vault permanentVault, ExecutionContext executionContext,
			out string? error, ObjVerEx? source = null, ObjVerEx? searchResult = null)
		{
			if (rule is not null)
			{
				var input = new ExecuteAndCommitExtMethodInput
				{
					ExecutionContext = executionContext,
					ModuleName = Name,
					RuleName = rule.Name,
					SourceObjVerString = source?.TryGetObjVerString(),
					VaultSearchObjVerString = searchResult?.TryGetObjVerString(),
				};
				// The input names the module, the rule and the objects as ObjVer strings. The
				// source's ObjID goes along with it, and is null when there is no source.
				var output = ExecuteExtMethod<ExecuteAndCommitExtMethodInput, ExecuteAndCommitExtMethodOutput>("ExecuteAndCommit", input, source?.ObjID, permanentVault);

				error = output?.Error;
				// Whitespace-only error text does not count as a failure. For example, an output
				// with Error "  " yields Succeeded, yet error still carries "  " back to the
				// caller.
				if (!string.IsNullOrWhiteSpace(output != null ? output.Error : null))
					return new OperationResultObject(OperationResult.Failed, error);
				// A missing output with no error is reported as NotRun rather than Succeeded, because
				// nothing confirms the rule actually ran.
				return new OperationResultObject(output is not null ? OperationResult.Succeeded : OperationResult.NotRun, error);
			}
			// Without a rule nothing is executed; the caller gets NotRun and an empty, non-null
			// error.
			error = string.Empty;
			return new OperationResultObject(OperationResult.NotRun, error);
		}

		public virtual CommittedRuleVaultModifications? CommitRuleModifications(UncommittedRuleModifications modifications, Vault vault,
			ExecutionContext executionContext, MFEventHandlerType eventType, int currentUserID = -1)
		{
			// The three NLog scope properties are pushed before the null check and last until the
			// method returns, so every log line written while committing carries the module key,
			// the module name and the rule name.
			using var moduleKeyScope = NLog.ScopeContext.PushProperty("ModuleKey", Key);
			using var moduleNameScope = NLog.ScopeContext.PushProperty("ModuleName", Name);
			using var rulesScope = NLog.ScopeContext.PushProperty("Rules", new string[] { modifications?.Rule?.Name });

			if (modifications is null) return null;

			var committedModifications = new CommittedRuleVaultModifications(modifications.Rule, null);
			List<UncommittedModification>? uncommittedModifications = modifications.Modifications;
			// A null modification list is treated as empty, which returns a result holding no
			// committed modifications.
			if (uncommittedModifications is null)
			{
				uncommittedModifications = new List<UncommittedModification>();
			}

			foreach (UncommittedModification? modification in uncommittedModifications)
			{
				// Null entries are skipped without being counted or reported.
				if (modification is not null)
				{
					try
					{
						var committedModification = CommitRuleModification(modification, modifications.Rule, vault, executionContext, eventType, currentUserID);

						var committedModificationList = committedModifications.Modifications;
						if (committedModificationList is null) continue;

						committedModificationList.Add(committedModification);
					}
					catch (Exception ex)
					{
						// When the rule's behaviour equals the enum default, the error is wrapped
						// and rethrown, and the remaining modifications are abandoned. Any other
						// behaviour logs the error and moves on to the next modification. A null
						// rule does the same, because null never equals the default value.
						if (modifications.Rule?.ErrorHandlingBehaviour == default(ErrorHandlingBehaviour))
							throw new TriggerBasedModuleException($"Error committing rule '{modifications.Rule.Name}' changes in vault.", ex);

						Log.Warn(ex, "Error committing rule changes in vault on source {Obj}.", modifications?.Source?.TryGetObjIDString());
						continue;
					}
				}
			}

			return committedModifications;
		}

		private CommittedVaultModification CommitRuleModification(
			UncommittedModification modification,
			TriggerBasedRule rule, Vault vault, ExecutionContext executionContext, MFEventHandlerType eventType,
			int currentUserID)
		{
			// Updates, creations and deletions are applied in that order, each from its own list
			// on the modification, and a null list is treated as empty.
			var modifiedObjects = new List<CommittedObject>();

			var objectsForUpdate = (modification is not null) ? modification.ObjectsForUpdate : null;
			if (objectsForUpdate is null)
			{
				objectsForUpdate = new List<ObjectForUpdate>();
			}
			foreach (var objectForUpdate in objectsForUpdate)
			{
				if (objectForUpdate is null) continue;

				// Entries whose ObjID string cannot be parsed are skipped silently.
				var objId = MFUtils.ParseObjIDString(objectForUpdate.ObjIdString);
				if (objId is null) continue;

				var objVerEx = new ObjVerEx(vault, objId.Type, objId.ID);
				// Refresh loads the object's current version, so the change check below compares
				// against what is in the vault now.
				objVerEx.Refresh();

				var updated = UpdatePropertiesOnObjectIfChanged(rule, objVerEx, objectForUpdate.UpdatedProperties, objectForUpdate.RemovedProperties, objectForUpdate.UpdatedAcl, eventType);
				// An object is written and recorded as modified only when its properties or ACL
				// produced a change, or when it has files to update or add.
				if (!updated &&
					!objectForUpdate.FilesForUpdate.Any() &&
					!objectForUpdate.FilesToAdd.Any())
				{
					continue;
				}

				// The final flag is true only when the rule runs from a vault event.
				CommitObjectPropertyChanges(rule, objVerEx, objectForUpdate,
					currentUserID, eventType, executionContext == ExecutionContext.FromEvent);

				Log.Info("Rule updated object {Obj}, version {ObjVer}.", objVerEx.TryGetObjIDString(), objVerEx.TryGetObjVerString());

				modifiedObjects.Add(new CommittedObject(objId.ID, objId.Type));
			}

			var createdObjects = new List<CommittedObject>();
			var objectsForCreation = (modification is not null) ? modification.ObjectsForCreation : null;
			if (objectsForCreation is null)
			{
				objectsForCreation = new List<ObjectForCreation>();
			}
			foreach (var objectForCreation in objectsForCreation)
			{
				// The object is created and checked in by one call, with no explicit ACL. If the
				// vault or its ObjectOperations is null, id stays null and nothing is recorded.
				var id = vault?.ObjectOperations?.CreateNewObjectExQuick(objectForCreation.Type, objectForCreation.Properties, objectForCreation.Files, objectForCreation.SFD, true, null);

				if (id is not null)
				{
					// Created objects also keep the creation configuration they were made with.
					createdObjects.Add(new CommittedObject(id.Value, objectForCreation.Type, objectForCreation.CreationConfiguration));
				}
			}

			var deletedObjects = new List<CommittedObject>();
			var objectsForDeletion = (modification is not null) ? modification.ObjectsForDeletion : null;
			if (objectsForDeletion is null)
			{
				objectsForDeletion = new List<ObjectForDeletion>();
			}

			foreach (var objectForDeletion in objectsForDeletion)
			{
				var objId = MFUtils.ParseObjIDString(objectForDeletion.ObjIdString);

				// Each listed object is deleted and then recorded by the type and ID parsed from
				// its string.
				var objVerEx = new ObjVerEx(vault, objId.Type, objId.ID);
				objVerEx.Delete();
				deletedObjects.Add(new CommittedObject(objId.ID, objId.Type));
			}

			return new CommittedVaultModification(modifiedObjects, createdObjects, deletedObjects);
		}
	}
}
