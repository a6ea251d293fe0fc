// Stand-in for the editor attributes of MFiles.VAF.Configuration (JsonConfEditor and its kin).
// The real ones steer the admin configuration editor; here they only hold the values the code sets,
// so that the configuration host and tools can read them back by reflection.
using System;
using MFilesAPI;

namespace MFiles.VAF.Configuration
{
	/// <summary>Common editor settings (label, help, visibility, default...).</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
	public partial class JsonConfEditorAttribute : Attribute
	{
		public string Label { get; set; }
		public string HelpText { get; set; }
		public bool IsRequired { get; set; }
		public object DefaultValue { get; set; }
		public bool Hidden { get; set; }
		public string ShowWhen { get; set; }
		public string HideWhen { get; set; }
		public string TypeEditor { get; set; }
		public string ChildTypeEditor { get; set; }
		public string ChildName { get; set; }
		public string NameMember { get; set; }
		public string Options { get; set; }
		public bool ClearOnCopy { get; set; }
		public string RegExMask { get; set; }
		public bool ReadOnly { get; set; }
		public string Description { get; set; }
	}

	/// <summary>Integer editor with bounds.</summary>
	public partial class JsonConfIntegerEditorAttribute : JsonConfEditorAttribute
	{
		public JsonConfIntegerEditorAttribute() { TypeEditor = "number"; Min = int.MinValue; Max = int.MaxValue; }
		public int Min { get; set; }
		public int Max { get; set; }
	}

	/// <summary>Floating point editor with bounds.</summary>
	public partial class JsonConfFloatEditorAttribute : JsonConfEditorAttribute
	{
		public JsonConfFloatEditorAttribute() { TypeEditor = "float"; Min = double.MinValue; Max = double.MaxValue; }
		public double Min { get; set; }
		public double Max { get; set; }
	}

	/// <summary>Single-line text editor.</summary>
	public partial class TextEditorAttribute : JsonConfEditorAttribute { }

	/// <summary>Multi-line text editor.</summary>
	public partial class MultilineTextEditorAttribute : JsonConfEditorAttribute
	{
		public MultilineTextEditorAttribute() { TypeEditor = "multiline"; }
	}

	/// <summary>Check box editor.</summary>
	public partial class JsonConfCheckBoxEditorAttribute : JsonConfEditorAttribute
	{
		public JsonConfCheckBoxEditorAttribute() { TypeEditor = "boolean"; }
	}

	/// <summary>Text editor.</summary>
	public partial class JsonConfTextEditorAttribute : JsonConfEditorAttribute { }

	/// <summary>List editor.</summary>
	public partial class JsonConfListEditorAttribute : JsonConfEditorAttribute { }

	/// <summary>Help text only.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = false)]
	public partial class JsonConfEditorControlHelpAttribute : Attribute
	{
		public string HelpText { get; set; }
	}

	/// <summary>Visibility only.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = false)]
	public partial class JsonConfEditorControlVisibilityAttribute : Attribute
	{
		public bool Hidden { get; set; }
		public string ShowWhen { get; set; }
		public string HideWhen { get; set; }
	}

	/// <summary>Default value only.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public partial class JsonConfEditorDefaultValueAttribute : Attribute
	{
		public object DefaultValue { get; set; }
	}

	/// <summary>Name of the children in a list.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = false)]
	public partial class JsonConfEditorChildrenAttribute : Attribute
	{
		public string ChildName { get; set; }
	}

	/// <summary>Marks a string as a password: kept out of views and logs.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public partial class IsPasswordAttribute : Attribute { }

	/// <summary>Who may see and change a configuration member.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public partial class SecurityAttribute : Attribute
	{
		/// <summary>User levels, lowest first.</summary>
		public enum UserLevel
		{
			Everyone = 0,
			PublicAccount = 1,
			ReadOnlyUser = 2,
			ValidatedAccount = 3,
			Validation = 4,
			WorkflowConfigurator = 5,
			ConfigurationAdministrator = 6,
			VaultAdmin = 7,
			Administrator = 8,
			SystemAdmin = 9,
			SystemAdministrator = 9,
			SysAdmin = 9,
			SysAdmins = 9,
			SuperUser = 10,
			Owner = 11
		}

		public UserLevel ChangeBy { get; set; } = UserLevel.VaultAdmin;
		public UserLevel ViewBy { get; set; } = UserLevel.VaultAdmin;
		public bool IsPassword { get; set; }
	}

	/// <summary>Label of an enum member or list item shown in the editor.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false)]
	public partial class ItemLabelAttribute : Attribute
	{
		public ItemLabelAttribute() { }
		public ItemLabelAttribute(string label) { Label = label; }
		public string Label { get; set; }
		public string JsonValue { get; set; }
	}

	/// <summary>Enum member naming through a resource key.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Enum, AllowMultiple = false)]
	public partial class MFEnumAttribute : Attribute
	{
		public string NameResourceKey { get; set; }
	}

	/// <summary>Options for an "options" editor come from a provider type.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public partial class ValueOptionsAttribute : Attribute
	{
		public ValueOptionsAttribute(Type providerType) { Type = providerType; }
		/// <summary>The IStableValueOptionsProvider type giving the options.</summary>
		public Type Type { get; set; }
	}

	/// <summary>Modes a TypedValueSetter may be set in.</summary>
	public enum TypedValueSettingMode
	{
		Default = 0, Empty, Clear, Null, AlwaysToNull, Static, StaticValue = Static, Constant, Literal, Fixed, Value, SelectValue,
		TextInput, Guid, DateAndTime, Dynamic, DynamicValue = Dynamic, DynamicExpression, DynamicExpressionOrValue, DynamicProperty,
		StaticExpression, Expression, Calculated, ValueFromProperty, PropertyValue, AssociatedProperty,
		MetadataCardPropertyValue, DisplayValue, ConfigurationParameter, PreDefinedValue, SettingListSelection, SettingListValue,
		SettingStaticValue, ValueList, Append, AlwaysOverwrite, Overridden, CreateEmptyTypedValue, CreateStaticTypedValue,
		CreateDynamicTypedValue,
		// One mode under the names the two generations of the callers use.
		CalculatedValue = Dynamic
	}

	/// <summary>Editor of a TypedValueSetter.</summary>
	public partial class ValueSetterAttribute : JsonConfEditorAttribute
	{
		public TypedValueSettingMode[] AllowedModes { get; set; }
		public string PropertyDefReferencePath { get; set; }
	}
}
