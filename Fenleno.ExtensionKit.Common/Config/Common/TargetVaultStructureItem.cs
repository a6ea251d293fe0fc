/*
 * Identifies an object type, class or property definition in a vault by alias, GUID, ID or name,
 * held as serialised configuration. Each Resolve method uses only the first identifier set, in the
 * order alias, GUID, ID, name. It turns that identifier into an ID with the vault's lookup calls,
 * then fetches the item by that ID. A missing or negative ID, or a null fetch, raises an exception
 * whose inner message is "Not resolved.". ToString shows an identifier for display but checks name
 * before ID.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
	[DataContract]
	public class TargetVaultStructureItem
	{
		[DataMember(Order = 10, Name = "Alias")]
		[JsonConfEditor(Label = "Alias", HelpText = "Alias.", IsRequired = false)]
		public string Alias { get; set; }

		[DataMember(Order = 11, Name = "Guid")]
		[JsonConfEditor(Label = "Guid", HelpText = "Guid.", IsRequired = false)]
		public string Guid { get; set; }

		[DataMember(Order = 12, Name = "Id")]
		[JsonConfIntegerEditor(Label = "Id", HelpText = "Id.", IsRequired = false, Min = 0)]
		public int? Id { get; set; }

		[DataMember(Order = 13, Name = "Name")]
		[JsonConfEditor(Label = "Name", HelpText = "Name.", IsRequired = false)]
		public string Name { get; set; }

		/// <summary>
		/// Display order differs from resolve order: with Name "Invoice" and Id 5 this returns
		/// "Invoice", while the Resolve methods use ID 5. Returns an empty string when nothing is
		/// set.
		/// </summary>
		public override string ToString()
		{
			if (string.IsNullOrWhiteSpace(Alias) == false)
				return Alias;
			if (string.IsNullOrWhiteSpace(Guid) == false)
				return Guid;
			if (string.IsNullOrWhiteSpace(Name) == false)
				return Name;
			if (Id.HasValue)
				return Id.ToString();
			return string.Empty;
		}

		public ObjType ResolveObjType(Vault vault)
		{
			int? val = -1;
			// Only the first non-blank identifier is tried, with no fall-through: if Alias is set
			// but unknown, Guid and Id are ignored. Name matches NameSingular exactly, case
			// included, and takes the first type found.
			val = string.IsNullOrWhiteSpace(Alias) == false 
				? vault?.ObjectTypeOperations?.GetObjectTypeIDByAlias(Alias) 
				: string.IsNullOrWhiteSpace(Guid) == false 
					? vault?.ObjectTypeOperations?.GetObjectTypeIDByGUID(Guid) 
					: Id.HasValue
						? Id
						: string.IsNullOrWhiteSpace(Name)
							? null
							: vault?.ObjectTypeOperations?.GetObjectTypes()?.Cast<ObjType>()
								.FirstOrDefault(o => o?.NameSingular == Name)?.ID;

			// The lookups above run outside this try, so their exceptions propagate unwrapped;
			// only the final fetch and the unresolved case are wrapped.
			try
			{
				ObjType ret = null;
				if (val != null && val.Value >= 0)
					ret = vault?.ObjectTypeOperations?.GetObjectType(val.Value);

				if (ret is null)
					throw new Exception("Not resolved.");

				return ret;
			}
			catch (Exception ex)
			{
				throw new Exception("Invalid object type set.", ex);
			}
		}


		public ObjectClass ResolveObjClass(Vault vault)
		{
			int? val = -1;
			// With only Name set, every object type's classes are searched in turn and the first
			// class whose name matches exactly is used, whichever type it belongs to.
			val = string.IsNullOrWhiteSpace(Alias) == false
				? vault?.ClassOperations?.GetObjectClassIDByAlias(Alias)
				: string.IsNullOrWhiteSpace(Guid) == false
					? vault?.ClassOperations?.GetObjectClassIDByGUID(Guid)
					: Id.HasValue
						? Id
						: string.IsNullOrWhiteSpace(Name)
							? null
							: vault?.ObjectTypeOperations?.GetObjectTypes()?.Cast<ObjType>()
								.Select(o => o?.ID).Where(t => t.HasValue)
								.Select(t => vault?.ClassOperations?.GetObjectClasses(t.Value)?.Cast<ObjectClass>()
									.FirstOrDefault(o => o?.Name == Name)?.ID)
								.FirstOrDefault(t => t.HasValue);

			try
			{
				ObjectClass ret = null;
				if (val != null && val.Value >= 0)
					ret = vault?.ClassOperations?.GetObjectClass(val.Value);

				if (ret is null)
					throw new Exception("Not resolved.");

				return ret;
			}
			catch (Exception ex)
			{
				throw new Exception("Invalid object class set.", ex);
			}
		}

		public PropertyDef ResolveProperty(Vault vault)
		{
			int? val = -1;
			val = string.IsNullOrWhiteSpace(Alias) == false
				? vault?.PropertyDefOperations?.GetPropertyDefIDByAlias(Alias)
				: string.IsNullOrWhiteSpace(Guid) == false
					? vault?.PropertyDefOperations?.GetPropertyDefIDByGUID(Guid)
					: Id.HasValue
						? Id
						: string.IsNullOrWhiteSpace(Name)
							? null
							: vault?.PropertyDefOperations?.GetPropertyDefs()?.Cast<PropertyDef>()
								.FirstOrDefault(o => o?.Name == Name)?.ID;

			try
			{
				PropertyDef ret = null;
				if (val != null && val.Value >= 0)
					ret = vault?.PropertyDefOperations?.GetPropertyDef(val.Value);

				if (ret is null)
					throw new Exception("Not resolved.");

				return ret;
			}
			catch (Exception ex)
			{
				throw new Exception("Invalid property set.", ex);
			}
		}
	}
}
