/*
 * Turns an enabled extended-permissions rule into pending ACL updates for vault objects and
 * returns them rather than applying them. For each permission set in the rule, the first object
 * found by the set's target search is resolved. The set's mode (disable automatic permissions,
 * append, overwrite or delete) then edits a pending pair of ACLs for that object: one for the
 * latest version and one for all versions. Sets that reach the same object ID share one pair, so
 * later sets build on earlier ones in configuration order, except where overwrite starts a version
 * afresh. Each pending ACL then becomes one update entry in a single modification returned to the
 * trigger-based base class.
 */
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions.Config;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions.Config.Permissions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.ExtendedPermissions
{
	public class ExtendedPermissionsModule : TriggerBasedModuleHybrid<Configuration, ExtendedPermissionsRuleGroup, ExtendedPermissionsRule, AdvancedModuleSettings>
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public ExtendedPermissionsModule(IApplicationLicense license, Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
		{
		}

		/// <inheritdoc />
		public override ushort EventId => 8270;

		/// <inheritdoc />
		public override string Key => "ExtendedPermissions";

		/// <inheritdoc />
		public override string Name => "Extended Permissions";

		/// <inheritdoc />
		public override string Description => "Define rules for extended permissions.";

		/// <inheritdoc />
		protected override UncommittedRuleModifications ExecuteRuleInMemory(ObjVerEx triggerObj, ObjVerEx vaultSearch,
			ExtendedPermissionsRule rule, TriggerMatchType matchType, Common.ExecutionContext executionContext, int currentUserID = -1)
		{
			// Both scope properties are attached to every log event written inside these blocks,
			// including the trace and warning lines from the helpers below, and are removed when
			// the blocks end.
			using (var scopedRules = NLog.ScopeContext.PushProperty(NLogConstants.Rules, new[] { rule?.Name }))
			using (var scopedBusinessCritical = NLog.ScopeContext.PushProperty(NLogConstants.BusinessCritical, rule?.BusinessCritical))
			{
				// The empty result still carries the rule and both object IDs, so the caller gets
				// a non-null result even when nothing is evaluated.
				var uncommittedRuleModifications = new UncommittedRuleModifications(rule, triggerObj?.ObjID, vaultSearch?.ObjID);
				// A null rule fails the property pattern just as a disabled one does, so neither
				// needs its own check.
				if (triggerObj == null || rule is not { Enabled: true })
				{
					return uncommittedRuleModifications;
				}

				// The vault search object may be null here; it is passed on to each set's target
				// search as is.
				return GetUncommittedModifications(rule, triggerObj, vaultSearch);
			}
		}

		private UncommittedRuleModifications GetUncommittedModifications(ExtendedPermissionsRule rule, ObjVerEx source, ObjVerEx vaultSearch)
		{
			// Unlike the early return above, this result always gets exactly one modification,
			// whose update list stays empty when no set resolves a target.
			var uncommitted = new UncommittedRuleModifications(rule, source?.ObjID, vaultSearch?.ObjID);
			var modification = new UncommittedModification();
			// Keyed by the object's ID string, so sets that resolve different versions of one
			// object share a single entry.
			var currentAcls = new Dictionary<string, CurrentPermissionModification>();

			// note that when users wish to change only the AllObjVersions acl we still need to grab an updated
			// latest version acl so to keep both synced
			foreach (var permissionSet in rule?.PermissionsSet ?? Enumerable.Empty<PermissionSet>())
			{
				// Only the first object of the search result is used; any further matches are
				// ignored, and a null result is treated like an empty one.
				var objVerEx = permissionSet.SetPermissionsOn.GetObjects(source, vaultSearch, permissionSet.ExcludeSourceFromVaultSearchResults, permissionSet.StaticVaultSearchFilters, permissionSet.DynamicSearchFilters, permissionSet.SpecifySearchSort)?.FirstOrDefault();
				if (objVerEx == null)
				{
					_logger.Trace("Target object not found for permission set for trigger object {TriggerObject}.", source.TryGetObjVerString());
					continue;
				}
				
				// Sets are applied in configuration order, which matters because each one edits
				// the pending ACLs left by the ones before it.
				AddModificationToDict(currentAcls, objVerEx, permissionSet);
			}

			// The loop variable holds the ID-string key, which is what the update entries and log
			// lines receive.
			foreach (var objVerEx in currentAcls.Select(keyValue => keyValue.Key))
			{
				var acl = currentAcls[objVerEx];
				if (acl.AllVersions != null)
				{
					// The all-versions ACL is passed with the flag set to true, and the
					// latest-version ACL below with it set to false; an object with both pending
					// gets two entries, all versions first.
					var aclForUpdate = new AclForUpdate(acl.AllVersions, true);
					_logger.Trace("Setting permissions for all versions of object {ObjVerStr}.", objVerEx);
					modification.ObjectsForUpdate.Add(new(objVerEx, null, null, null, null, aclForUpdate, null));
				}

				// A version with no pending ACL produces no entry, so it keeps its current
				// permissions.
				if (acl.LatestVersion != null)
				{
					var aclForUpdate = new AclForUpdate(acl.LatestVersion, false);
					_logger.Trace("Setting permissions for latest version of object {ObjVerStr}.", objVerEx);
					modification.ObjectsForUpdate.Add(new(objVerEx, null, null, null, null, aclForUpdate, null));
				}
			}

			uncommitted.Modifications.Add(modification);
			return uncommitted;
		}

		private static void AddModificationToDict(Dictionary<string, CurrentPermissionModification> currentAcls, ObjVerEx objVerEx, PermissionSet permissionSet)
		{
			// The out flag tells whether the returned ID names a group or a user; both are passed
			// on to the ACL edits.
			var userOrGroupId = permissionSet.GroupOrUserId(objVerEx, out var isGroup);
			// The value -1 means the ID could not be resolved. Disabling automatic permissions
			// uses no user or group, so only that mode continues without one.
			if (userOrGroupId == -1 && permissionSet.SetPermissionMode != PermissionSetMode.DisableAutoPermissions)
			{
				_logger.Warn("Failed resolving group or user ID for value {UserOrGroupId}", permissionSet.Value);
				return;
			}

			// An existing entry is reused, so this set edits the ACLs that earlier sets already
			// changed; otherwise a new, empty pair is started.
			var currentModification = currentAcls.ContainsKey(objVerEx.TryGetObjIDString())
				? currentAcls[objVerEx.TryGetObjIDString()]
				: new CurrentPermissionModification();

			switch (permissionSet.SetPermissionMode)
			{
				case PermissionSetMode.DisableAutoPermissions:
					DisableAutomaticPermissions(currentAcls, currentModification, objVerEx, permissionSet);
					return;
				case PermissionSetMode.Append:
					AddAction(currentAcls, currentModification, objVerEx, permissionSet, userOrGroupId, isGroup);
					return;
				case PermissionSetMode.Overwrite:
					OverwriteAction(currentAcls, currentModification, objVerEx, permissionSet, userOrGroupId, isGroup);
					return;
				case PermissionSetMode.Delete:
					DeleteAction(currentAcls, currentModification, objVerEx, permissionSet, userOrGroupId, isGroup);
					return;
				default:
					// Reached only for a mode value outside the four handled above, which stops
					// the whole rule evaluation.
					throw new ArgumentOutOfRangeException($"Inavlid set permissions action {permissionSet.SetPermissionMode}");
			}
		}

		/// <summary>
		/// This is a special action that requires setting the acl for details impacting objects that may also want
		/// to override a specific acl.
		/// </summary>
		/// <param name="currentAcls">Aggregated object acl changes</param>
		/// <param name="currentModification">The current modification for an object to compare across rules</param>
		private static void DisableAutomaticPermissions(Dictionary<string, CurrentPermissionModification> currentAcls, CurrentPermissionModification currentModification,
			ObjVerEx objVerEx, PermissionSet permissionSet)
		{
			switch (permissionSet.SetPermissionVersion)
			{
				// Each case clones the object's current ACL only when no pending ACL exists, so
				// the edits are made on a copy and earlier sets' changes are kept.
				case PermissionSetVersion.LatestObjVersion:
					currentModification.LatestVersion = currentModification.LatestVersion ??
					                                    ((IObjectVersionPermissions)objVerEx.Permissions).AccessControlList.Clone();
					AclHelpers.SetActiveAutomaticProperties(currentModification.LatestVersion, false);
					break;
				// Automatic permissions are switched off in the all-versions ACL, while the latest
				// version's pending ACL has them set active, so only the older versions lose them.
				case PermissionSetVersion.AllPreviousObjVersion:
					currentModification.LatestVersion = currentModification.LatestVersion ??
					                                    ((IObjectVersionPermissions)objVerEx.Permissions).AccessControlList.Clone();
					currentModification.AllVersions = currentModification.AllVersions ?? ((IObjectVersionPermissions)objVerEx.Permissions).AccessControlList.Clone();
					AclHelpers.SetActiveAutomaticProperties(currentModification.AllVersions, false);
					AclHelpers.SetActiveAutomaticProperties(currentModification.LatestVersion, true);
					break;
				// Only the all-versions ACL is touched here; the latest version keeps whatever
				// pending state it already had, or gets no update of its own.
				case PermissionSetVersion.AllObjVersions:
					currentModification.AllVersions = currentModification.AllVersions ?? ((IObjectVersionPermissions)objVerEx.Permissions).AccessControlList.Clone();
					AclHelpers.SetActiveAutomaticProperties(currentModification.AllVersions, false);
					break;
				default:
					throw new ArgumentOutOfRangeException($"Inavlid set permissions version {permissionSet.SetPermissionVersion}");
			}

			// Needed for a new entry; for an existing entry it stores the same instance again.
			currentAcls[objVerEx.TryGetObjIDString()] = currentModification;
		}

		/// <summary>
		/// Unlike append and delete, overwrite starts the versions it targets from a fresh ACL from
		/// AclHelpers.OverwriteAcl and does not reuse their pending ACLs. Any earlier set's changes
		/// to those versions in the same rule are discarded.
		/// </summary>
		private static void OverwriteAction(Dictionary<string, CurrentPermissionModification> currentAcls, CurrentPermissionModification currentModification,
			ObjVerEx objVerEx, PermissionSet permissionSet, int userOrGroupId, bool isGroup)
		{
			if (permissionSet.SetPermissionVersion == PermissionSetVersion.AllObjVersions ||
			    permissionSet.SetPermissionVersion == PermissionSetVersion.AllPreviousObjVersion)
			{
				// Example: with user 5 appended by an earlier set, overwriting with group 3 yields
				// a fresh ACL holding group 3 but not user 5.
				currentModification.AllVersions = AclHelpers.OverwriteAcl(objVerEx);
				AclHelpers.AddOrReplace(currentModification.AllVersions, permissionSet, userOrGroupId, isGroup);
			}

			// For AllPreviousObjVersion the latest version keeps its pending ACL, or the object's
			// current ACL if none, so only the older versions change.
			if (permissionSet.SetPermissionVersion == PermissionSetVersion.AllPreviousObjVersion)
				currentModification.LatestVersion = currentModification.LatestVersion ?? ((IObjectVersionPermissions)objVerEx.Permissions).AccessControlList.Clone();
			else
			{
				currentModification.LatestVersion = AclHelpers.OverwriteAcl(objVerEx);
				AclHelpers.AddOrReplace(currentModification.LatestVersion, permissionSet, userOrGroupId, isGroup);
			}

			currentAcls[objVerEx.TryGetObjIDString()] = currentModification;
		}

		/// <summary>
		/// Example: set one appends user 5 to all versions, set two deletes group 3 from the latest
		/// version. The all-versions ACL gains user 5, while the latest ACL gains user 5 and loses
		/// group 3.
		/// </summary>
		private static void AddAction(Dictionary<string, CurrentPermissionModification> currentAcls, CurrentPermissionModification currentModification,
			ObjVerEx objVerEx, PermissionSet permissionSet, int userOrGroupId, bool isGroup)
		{
			// Both all-version scopes write into the all-versions ACL; the latest-version-only
			// scope leaves it as it is.
			if (permissionSet.SetPermissionVersion == PermissionSetVersion.AllObjVersions ||
			    permissionSet.SetPermissionVersion == PermissionSetVersion.AllPreviousObjVersion)
			{
				currentModification.AllVersions = currentModification.AllVersions ?? ((IObjectVersionPermissions)objVerEx.Permissions).AccessControlList.Clone();
				AclHelpers.AddOrReplace(currentModification.AllVersions, permissionSet, userOrGroupId, isGroup);
			}

			// The latest ACL is always ensured here, even for AllPreviousObjVersion, so both ACLs
			// start from the same object state.
			currentModification.LatestVersion = currentModification.LatestVersion ?? ((IObjectVersionPermissions)objVerEx.Permissions).AccessControlList.Clone();
			// The latest version keeps its pending ACL, or the object's current ACL if none. For
			// AllPreviousObjVersion only the older versions get the entry.
			if (permissionSet.SetPermissionVersion != PermissionSetVersion.AllPreviousObjVersion)
				AclHelpers.AddOrReplace(currentModification.LatestVersion, permissionSet, userOrGroupId, isGroup);

			currentAcls[objVerEx.TryGetObjIDString()] = currentModification;
		}

		private static void DeleteAction(Dictionary<string, CurrentPermissionModification> currentAcls, CurrentPermissionModification currentModification,
			ObjVerEx objVerEx, PermissionSet permissionSet, int userOrGroupId, bool isGroup)
		{
			// As in append, the all-version scopes edit the all-versions ACL, keeping earlier
			// sets' changes.
			if (permissionSet.SetPermissionVersion == PermissionSetVersion.AllObjVersions ||
			    permissionSet.SetPermissionVersion == PermissionSetVersion.AllPreviousObjVersion)
			{
				currentModification.AllVersions = currentModification.AllVersions ?? ((IObjectVersionPermissions)objVerEx.Permissions).AccessControlList.Clone();
				// Removes the entry for this user or group ID, using the group flag to tell a
				// group from a user with the same number.
				AclHelpers.Delete(currentModification.AllVersions, userOrGroupId, isGroup);
			}

			// Ensured for every scope, so an object touched only by a delete still gets a
			// latest-version update entry.
			currentModification.LatestVersion = currentModification.LatestVersion ?? ((IObjectVersionPermissions)objVerEx.Permissions).AccessControlList.Clone();
			// The latest version keeps its pending ACL, or the object's current ACL if none. For
			// AllPreviousObjVersion the removal applies only through the all-versions ACL.
			if (permissionSet.SetPermissionVersion != PermissionSetVersion.AllPreviousObjVersion)
				AclHelpers.Delete(currentModification.LatestVersion, userOrGroupId, isGroup);

			currentAcls[objVerEx.TryGetObjIDString()] = currentModification;
		}
	}
}
