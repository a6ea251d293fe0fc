// Stand-in for the metadata structure validation of MFiles.VAF.Configuration: checks that the vault
// structure references of an application (MFIdentifier members marked [MFPropertyDef], [MFClass], ...,
// static ones on types and instance ones in the configuration) resolve against the vault, and collects
// the findings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using MFilesAPI;

namespace MFiles.VAF.Configuration
{
	/// <summary>Findings of a validation.</summary>
	public abstract partial class ValidationResultBase
	{
		public List<ValidationFinding> Findings { get; } = new List<ValidationFinding>();

		public void AddFinding(ValidationFinding finding) { if (finding != null) Findings.Add(finding); }

		public void AddFinding(ValidationFindingType type, string context, string message) => Findings.Add(new ValidationFinding(type, context, message));

		public void AddRange(IEnumerable<ValidationFinding> findings) { if (findings != null) Findings.AddRange(findings.Where(f => f != null)); }

		/// <summary>No finding is an error.</summary>
		public bool IsValid => !Findings.Any(f => f.IsError);

		public int Count => Findings.Count;

		public override string ToString() => string.Join(Environment.NewLine, Findings);
	}

	/// <summary>The result of a configuration / structure validation.</summary>
	public partial class ValidationResultForValidation : ValidationResultBase
	{
	}

	/// <summary>Base of the licence content classes an application reads from its licence. Data only:
	/// it grants nothing (the licence check itself is in MFiles.VAF and always refuses here).</summary>
	[DataContract]
	public abstract partial class LicenseContentBase
	{
	}

	/// <summary>Resolves the structure references of an object or type against a vault.</summary>
	public partial class MetadataStructureValidator
	{
		/// <summary>
		/// Validates <paramref name="item"/> (an object: its instance members, recursively; a Type: its
		/// static members) and adds findings to <paramref name="result"/>. Returns false when a
		/// reference did not resolve or a required one is missing.
		/// </summary>
		public virtual bool ValidateItem(Vault vault, string itemId, object item, ValidationResultBase result, string parentPath, int recursionLimit)
		{
			if (item == null) return true;
			var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
			return Validate(vault, string.IsNullOrEmpty(parentPath) ? itemId : parentPath + "." + itemId, item, result, recursionLimit, visited);
		}

		private bool Validate(Vault vault, string path, object item, ValidationResultBase result, int depth, HashSet<object> visited)
		{
			if (item == null || depth < 0) return true;
			bool isType = item is Type;
			var type = isType ? (Type)item : item.GetType();
			if (!isType && (type.IsPrimitive || item is string || item is decimal || item is DateTime || type.IsEnum)) return true;
			if (!isType && !visited.Add(item)) return true;
			bool ok = true;
			if (!isType && item is IEnumerable list && !(item is MFIdentifier))
			{
				int i = 0;
				foreach (var element in list)
					ok = Validate(vault, $"{path}[{i++}]", element, result, depth - 1, visited) && ok;
				return ok;
			}

			if (type.Assembly == typeof(object).Assembly || type.Namespace?.StartsWith("MFilesAPI") == true || type.Namespace?.StartsWith("System") == true) return true;

			var flags = BindingFlags.Public | BindingFlags.NonPublic | (isType ? BindingFlags.Static : BindingFlags.Instance);
			foreach (var member in type.GetMembers(flags))
			{
				Type memberType;
				Func<object> getValue;
				if (member is FieldInfo f)
				{
					if (f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) continue;
					memberType = f.FieldType;
					getValue = () => f.GetValue(isType ? null : item);
				}
				else if (member is PropertyInfo p && p.GetIndexParameters().Length == 0 && p.GetGetMethod(true) != null)
				{
					memberType = p.PropertyType;
					getValue = () => p.GetValue(isType ? null : item);
				}
				else continue;

				var attribute = member.GetCustomAttributes(typeof(MFIdentifierAttributeBase), true).OfType<MFIdentifierAttributeBase>().FirstOrDefault();
				bool configured = attribute != null || member.IsDefined(typeof(DataMemberAttribute), true);
				if (!configured) continue;

				object value;
				try { value = getValue(); }
				catch (Exception e)
				{
					result?.AddFinding(ValidationFindingType.Error, path + "." + member.Name, "Cannot read the value: " + (e.InnerException ?? e).Message);
					ok = false;
					continue;
				}

				var memberPath = path + "." + member.Name;
				if (attribute != null && value is MFIdentifier identifier)
					ok = Check(vault, memberPath, identifier, attribute, result) && ok;
				else if (attribute != null && value is IEnumerable identifiers && !(value is string) && typeof(IEnumerable<MFIdentifier>).IsAssignableFrom(memberType))
				{
					int i = 0;
					foreach (MFIdentifier id in identifiers)
						ok = Check(vault, $"{memberPath}[{i++}]", id, attribute, result) && ok;
				}
				else if (attribute != null && value == null)
				{
					if (attribute.Required || !attribute.AllowEmpty)
					{
						result?.AddFinding(ValidationFindingType.RequiredFieldMissing, memberPath, "A value is required.");
						ok = false;
					}
				}
				else if (value != null && !(value is MFIdentifier))
					ok = Validate(vault, memberPath, value, result, depth - 1, visited) && ok;
			}
			return ok;
		}

		private static bool Check(Vault vault, string path, MFIdentifier identifier, MFIdentifierAttributeBase attribute, ValidationResultBase result)
		{
			if (identifier == null || identifier.IsEmpty)
			{
				if (attribute.Required || !attribute.AllowEmpty)
				{
					result?.AddFinding(ValidationFindingType.RequiredFieldMissing, path, "A value is required.");
					return false;
				}
				return true;
			}
			try
			{
				if (attribute is MFValueListItemAttribute vli)
					identifier.ResolveValueListItem(vault, vli.ValueList);
				else
					identifier.Resolve(vault, TargetType(attribute));
				return true;
			}
			catch (Exception e)
			{
				result?.AddFinding(ValidationFindingType.Error, path, e.Message);
				return false;
			}
		}

		/// <summary>The API type an attribute's identifier names.</summary>
		public static Type TargetType(MFIdentifierAttributeBase attribute)
		{
			switch (attribute)
			{
				case MFPropertyDefAttribute _: return typeof(PropertyDef);
				case MFClassAttribute _: return typeof(ObjectClass);
				case MFObjTypeAttribute _: return typeof(ObjType);
				case MFValueListAttribute _: return typeof(ObjType);
				case MFWorkflowAttribute _: return typeof(Workflow);
				case MFStateAttribute _: return typeof(State);
				case MFStateTransitionAttribute _: return typeof(StateTransition);
				case MFValueListItemAttribute _: return typeof(ValueListItem);
				default: return null;
			}
		}

		private sealed class ReferenceEqualityComparer : IEqualityComparer<object>
		{
			public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
			public new bool Equals(object x, object y) => ReferenceEquals(x, y);
			public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
		}
	}
}
