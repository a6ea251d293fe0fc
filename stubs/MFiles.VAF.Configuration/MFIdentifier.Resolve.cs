// Stand-in for MFiles.VAF.Configuration.MFIdentifier (continued): resolving the alias / GUID against a
// vault's structure through the MFilesAPI operations.
using System;
using System.Globalization;
using MFilesAPI;

namespace MFiles.VAF.Configuration
{
	public partial class MFIdentifier
	{
		/// <summary>
		/// Finds the id of the element for the alias or GUID in the vault. <paramref name="type"/> says
		/// what kind of element it is (ObjType, ObjectClass, PropertyDef, Workflow, State,
		/// StateTransition, ValueListItem, UserGroup, UserAccount, or their ...Admin forms). An id given
		/// directly stays as it is. Throws when the alias/GUID is not found.
		/// </summary>
		public void Resolve(Vault vault, Type type, bool forceRefresh = false)
		{
			if (vault == null) throw new ArgumentNullException(nameof(vault));
			if (IsResolved && !forceRefresh) return;
			if (string.IsNullOrEmpty(Alias) && string.IsNullOrEmpty(Guid))
			{
				// Given as an id (or empty): nothing to look up.
				if (idAvailable) ResolvedType = type;
				return;
			}
			var found = Find(vault, type);
			if (found < 0)
				throw new InvalidOperationException($"Cannot resolve '{Value}' as {type?.Name ?? "vault element"}: no element with that {(string.IsNullOrEmpty(Alias) ? "GUID" : "alias")}.");
			SetResolved(found, type);
		}

		/// <summary>Like Resolve, but returns false instead of throwing.</summary>
		public bool TryResolve(Vault vault, Type type, bool forceRefresh = false)
		{
			try { Resolve(vault, type, forceRefresh); return IsResolved; }
			catch (Exception) { return false; }
		}

		private int Find(Vault vault, Type type)
		{
			var name = type?.Name ?? string.Empty;
			if (name.EndsWith("Class", StringComparison.Ordinal) && name != "ObjectClass") name = name.Substring(0, name.Length - "Class".Length);
			if (name.EndsWith("Admin", StringComparison.Ordinal)) name = name.Substring(0, name.Length - "Admin".Length);
			bool byAlias = !string.IsNullOrEmpty(Alias);
			int r;
			switch (name)
			{
				case "ObjType":
				case "ObjectType":
					r = byAlias ? vault.ObjectTypeOperations.GetObjectTypeIDByAlias(Alias) : vault.ObjectTypeOperations.GetObjectTypeIDByGUID(Guid);
					if (r < 0) r = byAlias ? vault.ValueListOperations.GetValueListIDByAlias(Alias) : vault.ValueListOperations.GetValueListIDByGUID(Guid);
					return r;
				case "ValueList":
					return byAlias ? vault.ValueListOperations.GetValueListIDByAlias(Alias) : vault.ValueListOperations.GetValueListIDByGUID(Guid);
				case "ObjectClass":
					return byAlias ? vault.ClassOperations.GetObjectClassIDByAlias(Alias) : vault.ClassOperations.GetObjectClassIDByGUID(Guid);
				case "PropertyDef":
					return byAlias ? vault.PropertyDefOperations.GetPropertyDefIDByAlias(Alias) : vault.PropertyDefOperations.GetPropertyDefIDByGUID(Guid);
				case "Workflow":
					return byAlias ? vault.WorkflowOperations.GetWorkflowIDByAlias(Alias) : vault.WorkflowOperations.GetWorkflowIDByGUID(Guid);
				case "State":
					return byAlias ? vault.WorkflowOperations.GetWorkflowStateIDByAlias(Alias) : vault.WorkflowOperations.GetWorkflowStateIDByGUID(Guid);
				case "StateTransition":
					return byAlias ? vault.WorkflowOperations.GetWorkflowStateTransitionIDByAlias(Alias) : -1;
				case "UserGroup":
					return byAlias ? vault.UserGroupOperations.GetUserGroupIDByAlias(Alias) : -1;
				case "UserAccount":
				case "User":
					return byAlias ? vault.UserOperations.GetUserIDByLoginName(Alias) : -1;
				default:
					throw new NotSupportedException($"Resolving identifiers of type {type?.FullName ?? "(none)"} is not supported.");
			}
		}

		/// <summary>Resolves a value list item by GUID (or by display id when given as an alias) in the list.</summary>
		public void ResolveValueListItem(Vault vault, int valueList, bool forceRefresh = false)
		{
			if (vault == null) throw new ArgumentNullException(nameof(vault));
			if (IsResolved && !forceRefresh) return;
			if (!string.IsNullOrEmpty(Guid))
				SetResolved(vault.ValueListItemOperations.GetValueListItemIDByGUID(valueList, Guid), typeof(ValueListItem));
			else if (!string.IsNullOrEmpty(Alias))
				SetResolved(vault.ValueListItemOperations.GetValueListItemByDisplayID(valueList, Alias).ID, typeof(ValueListItem));
			if (!IsResolved && (!string.IsNullOrEmpty(Guid) || !string.IsNullOrEmpty(Alias)))
				throw new InvalidOperationException($"Cannot resolve '{Value}' as an item of value list {valueList}.");
		}
	}

	/// <summary>Resolving identifiers from the vault's side.</summary>
	public static partial class MFIdentifierVaultExtensions
	{
		/// <summary>The id of the element the identifier names (resolving it if needed).</summary>
		public static int ResolveID(this Vault vault, Type type, MFIdentifier identifier)
		{
			if (identifier == null) return -1;
			identifier.Resolve(vault, type);
			return identifier.ID;
		}
	}
}
