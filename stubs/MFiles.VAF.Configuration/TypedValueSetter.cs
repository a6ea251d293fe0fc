// Stand-in for MFiles.VAF.Configuration.TypedValueSetter: a configured way of giving a property its
// value - a fixed (static) typed value, or a placeholder expression (dynamic value) expanded per object.
using System.Runtime.Serialization;
using MFiles.VAF.Configuration.JsonAdaptor;

namespace MFiles.VAF.Configuration
{
	[DataContract]
	public partial class TypedValueSetter
	{
		/// <summary>How the value is given.</summary>
		[DataMember(Order = 0, Name = "Mode")]
		public TypedValueSettingMode Mode { get; set; } = TypedValueSettingMode.Default;

		/// <summary>The fixed value (static modes).</summary>
		[DataMember(Order = 1, Name = "TypedValue", EmitDefaultValue = false)]
		public TypedValueJA TypedValue { get; set; }

		/// <summary>The expression with placeholders (dynamic modes), e.g. "%PROPERTY_0%".</summary>
		[DataMember(Order = 2, Name = "DynamicValue", EmitDefaultValue = false)]
		public string DynamicValue { get; set; }

		/// <summary>Whether the setter is in a mode that expands an expression.</summary>
		public bool IsDynamic => Mode == TypedValueSettingMode.Dynamic || Mode == TypedValueSettingMode.DynamicValue
			|| Mode == TypedValueSettingMode.DynamicExpression || Mode == TypedValueSettingMode.DynamicProperty
			|| Mode == TypedValueSettingMode.Expression || Mode == TypedValueSettingMode.CreateDynamicTypedValue
			|| (Mode == TypedValueSettingMode.DynamicExpressionOrValue && !string.IsNullOrEmpty(DynamicValue));

		/// <summary>Whether the setter gives no value (clears the property).</summary>
		public bool IsEmpty => Mode == TypedValueSettingMode.Empty || Mode == TypedValueSettingMode.Clear || Mode == TypedValueSettingMode.Null
			|| Mode == TypedValueSettingMode.AlwaysToNull || Mode == TypedValueSettingMode.CreateEmptyTypedValue;

		public override string ToString() => IsDynamic ? $"{Mode}: {DynamicValue}" : $"{Mode}: {TypedValue}";
	}

	/// <summary>An MFObjType reference (other name).</summary>
	public partial class MFObjectTypeAttribute : MFObjTypeAttribute { }

	/// <summary>An MFClass reference (other name).</summary>
	public partial class MFObjectClassAttribute : MFClassAttribute { }
}
