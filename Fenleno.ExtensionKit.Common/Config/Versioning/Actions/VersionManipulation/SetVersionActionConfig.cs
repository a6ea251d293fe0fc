/*
 * Concrete set-version configuration that adds one value configuration per numbering kind, each
 * shown in the editor only when VersionType matches. Value selects the configuration for the
 * current VersionType, in the same way that the base class selects the property. The base class's
 * abstract Format, IntegerMin and IntegerMax are taken from Value, so GetVersionFromObject uses
 * the format and bounds of the chosen kind.
 */
using Fenleno.ExtensionKit.Common.Config.Versioning.VersioningTypes;
using Fenleno.ExtensionKit.Common.Numbering;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Versioning.Actions.VersionManipulation
{
	/// <summary>
	/// Base configuration for versioning number set action.
	/// </summary>
	[DataContract]
	public class SetVersionActionConfig : NumberVersioningActionConfig
	{
		/// <summary>
		/// Simple versioning value.
		/// </summary>
		[DataMember(Order = 10, Name = "SimpleValue")]
		[JsonConfEditor(IsRequired = false, Label = "Value", Hidden = true, ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Simple' }")]
		public virtual SimpleVersioningConfig SimpleValue { get; set; } = new SimpleVersioningConfig();
		/// <summary>
		/// Semantic versioning value.
		/// </summary>
		[DataMember(Order = 10, Name = "SemanticValue")]
		[JsonConfEditor(IsRequired = false, Label = "Value", Hidden = true, ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Semantic' }")]
		public virtual SemanticVersioningConfig SemanticValue { get; set; } = new SemanticVersioningConfig();
		/// <summary>
		/// Custom versioning value.
		/// </summary>
		[DataMember(Order = 10, Name = "CustomValue")]
		[JsonConfEditor(IsRequired = false, Label = "Value", Hidden = true, ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }")]
		public virtual CustomVersioningConfig CustomValue { get; set; } = new CustomVersioningConfig();
		/// <summary>
		/// Two part versioning value.
		/// </summary>
		[DataMember(Order = 10, Name = "TwoPartValue")]
		[JsonConfEditor(IsRequired = false, Label = "Value", Hidden = true, ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'TwoPart' }")]
		public virtual TwoPartVersioningConfig TwoPartValue { get; set; } = new TwoPartVersioningConfig();

		/// <summary>
		/// Value.
		/// </summary>
		[IgnoreDataMember]
		public VersioningConfig Value
		{
			get
			{
				// This switch matches the base class's VersionProperty switch, so the property and
				// the value always come from the same numbering kind. A null VersionType returns
				// null.
				switch (VersionType)
				{
					case NumberingType.Simple:
						return SimpleValue;
					case NumberingType.TwoPart:
						return TwoPartValue;
					case NumberingType.Semantic:
						return SemanticValue;
					case NumberingType.Custom:
						return CustomValue;
					default:
						return null;
				}
			}
		}
		
		/// <summary>
		/// The result is null when VersionType is unset or the selected value configuration is
		/// null.
		/// </summary>
		[IgnoreDataMember]
		public override string Format => Value?.NumberFormat;

		/// <summary>
		/// Only CustomVersioningConfig has bounds. For other kinds the cast gives null and 0 is
		/// used, but the base class passes these bounds only for Custom anyway.
		/// </summary>
		[IgnoreDataMember]
		public override int IntegerMin => (Value as CustomVersioningConfig)?.IntegerMin ?? 0;

		/// <summary>
		/// If VersionType is Semantic, Value is a SemanticVersioningConfig, the cast yields null,
		/// and the maximum becomes int.MaxValue. The same fallback applies when Custom is chosen
		/// but CustomValue is null.
		/// </summary>
		[IgnoreDataMember]
		public override int IntegerMax => (Value as CustomVersioningConfig)?.IntegerMax ?? int.MaxValue;
	}
}
