/*
 * Abstract base for a configured condition that checks one property of an object. It holds the
 * chosen property definition and an expected value that may be static, dynamic or empty.
 * Subclasses supply the operator and the Matches test. The public CreateTypedValue overloads look
 * up the property definition in the vault, then pass its data type and value list to the protected
 * overloads, which build the value according to the setter's mode.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
	[DataContract]
	[JsonConfEditor(NameMember = "Property")]
	public abstract class PropertyConditionBase
	{
		[DataMember(Order = 1, Name = "Property")]
		[MFPropertyDef(Required = true)]
		[JsonConfEditor(HelpText = "Property whose value will be checked.")]
		public MFIdentifier Property { get; set; }

		[DataMember(Order = 3, Name = "Value")]
		[ValueSetter(
			Hidden = true,
			IsRequired = true,
			PropertyDefReferencePath = ".parent._children{.key == 'Property' }",
			ShowWhen = ".parent._children{.key == 'Property' && .value != '' }",
			AllowedModes = new[] { TypedValueSettingMode.Empty, TypedValueSettingMode.Dynamic, TypedValueSettingMode.Static },
			HelpText = "Expected property value. Can be static or dynamic."
		)]
		public virtual TypedValueSetter Value { get; set; }

		public virtual TypedValue CreateTypedValue(ObjVerEx obj)
		{
			// Returns null instead of throwing when the vault's property operations are
			// unreachable or the configured property has no resolved ID.
			if (obj?.Vault?.PropertyDefOperations == null || Property?.IsIDAvailable != true)
			{
				return null;
			}

			var propDef = obj.Vault.PropertyDefOperations.GetPropertyDef(Property.ID);
			if (propDef == null)
			{
				return null;
			}

			// The definition's data type and value list decide how an empty or dynamic value is
			// built.
			return CreateTypedValue(obj, propDef.DataType, propDef.ValueList);
		}

		public virtual TypedValue CreateTypedValue(Vault vault)
		{
			if (vault?.PropertyDefOperations == null || Property?.IsIDAvailable != true)
			{
				return null;
			}

			var propDef = vault.PropertyDefOperations.GetPropertyDef(Property.ID);
			if (propDef == null)
			{
				return null;
			}

			return CreateTypedValue(vault, propDef.DataType, propDef.ValueList);
		}

		public abstract string OperatorDropdown { get; set; }

		public abstract bool Matches(ObjVerEx obj);

		protected TypedValue CreateTypedValue(ObjVerEx obj, MFDataType dataType, int valueList)
		{
			var mode = Value?.Mode;

			// A null Value gives a null mode, which falls to the default arm and yields null.
			return mode switch
			{
				TypedValueSettingMode.Static => Value.CreateStaticTypedValue(obj.Vault),
				TypedValueSettingMode.Dynamic => Value.CreateDynamicTypedValue(obj, dataType, valueList),
				TypedValueSettingMode.Empty => TypedValueCreate.CreateEmptyTypedValue(dataType),
				_ => null,
			};
		}

		protected TypedValue CreateTypedValue(Vault vault, MFDataType dataType, int valueList)
		{
			var mode = Value?.Mode;

			// There is no Dynamic arm, because a dynamic value needs an object; with only a vault,
			// Dynamic mode yields null.
			return mode switch
			{
				TypedValueSettingMode.Static => Value.CreateStaticTypedValue(vault),
				TypedValueSettingMode.Empty => TypedValueCreate.CreateEmptyTypedValue(dataType),
				_ => null,
			};
		}
	}
}
