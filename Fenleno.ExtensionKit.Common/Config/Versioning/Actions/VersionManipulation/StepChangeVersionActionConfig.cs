/*
 * Base configuration for actions that move a version number by a fixed step. Each numbering type,
 * Simple, TwoPart, Semantic or Custom, has its own default value and editor field, shown only when
 * VersionType matches. DefaultValue builds an INumbering from the field that matches VersionType,
 * and VersionChangeStep turns the abstract StepChange and the chosen version part into step text
 * in the same notation. Subclasses supply the step size and the Major, Minor or Patch part, and
 * Custom numbering is bounded by Min and Max.
 */
using System;
using System.Linq;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;
using System.Runtime.Serialization;
using MFilesAPI;
using Fenleno.VAF.Helpers.Core;
using Fenleno.ExtensionKit.Common.Config.Versioning.Common;
using Fenleno.ExtensionKit.Common.Config.Versioning.Actions.Snapshot;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Numbering;

namespace Fenleno.ExtensionKit.Common.Config.Versioning.Actions.VersionManipulation
{
	[DataContract]
	public abstract class StepChangeVersionActionConfig : NumberVersioningActionConfig
	{
		/// <summary>
		/// The four default-value fields below share the same editor label and order; each appears
		/// only when VersionType has the matching value.
		/// </summary>
		[DataMember(Order = 10, Name = "SimpleValue")]
		[JsonConfIntegerEditor(
			IsRequired = false,
			DefaultValue = 1,
			Label = "Default value",
			HelpText = "Default version value.",
			Hidden = true,
			ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Simple' }"
		)]
		public int DefaultSimpleValue { get; set; } = 1;

		/// <summary>
		/// The mask allows exactly two dot-separated digit groups, for example "1.0" or "12.3"; "1"
		/// or "1.0.0" is rejected.
		/// </summary>
		[DataMember(Order = 10, Name = "TwoPartValue")]
		[TextEditor(
			RegExMask = "^\\d+\\.\\d+$",
			IsRequired = false,
			DefaultValue = "1.0",
			Label = "Default value",
			HelpText = "Default two part version value.",
			Hidden = true,
			ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'TwoPart' }"
		)]
		public string DefaultTwoPartValue { get; set; } = "1.0";

		/// <summary>
		/// Three digit groups are required, for example "1.0.0".
		/// </summary>
		[DataMember(Order = 10, Name = "SemanticValue")]
		[TextEditor(
			RegExMask = "^\\d+\\.\\d+\\.\\d+$",
			IsRequired = false,
			DefaultValue = "1.0.0",
			Label = "Default value",
			HelpText = "Default semantic version value.",
			Hidden = true,
			ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Semantic' }"
		)]
		public string DefaultSemanticValue { get; set; } = "1.0.0";

		[DataMember(Order = 10, Name = "CustomValue")]
		[TextEditor(
			Label = "Default value",
			HelpText = "Default Custom version value.",
			Hidden = true,
			ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }"
		)]
		public string DefaultCustomValue { get; set; } = null;

		/// <summary>
		/// Used only by Custom numbering, where it is sent along with the step size in
		/// VersionChangeStep.
		/// </summary>
		[DataMember(Order = 10, Name = "StepChangePartRegex")]
		[TextEditor(
			Label = "Step change part regex",
			HelpText = "Step change part regex.",
			Hidden = true,
			ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }"
		)]
		public virtual string StepChangePartRegex { get; set; } = null;

		/// <summary>
		/// Computed from the field that matches VersionType. A TwoPart or Semantic default that
		/// TryParse cannot read gives null, as does an unknown VersionType, so callers must handle
		/// null.
		/// </summary>
		[IgnoreDataMember]
		public INumbering DefaultValue
		{
			get
			{
				switch( VersionType )
				{
					case NumberingType.Simple:
						return new SimpleNumbering( DefaultSimpleValue, Format );

					case NumberingType.TwoPart:
						if( TwoPartNumbering.TryParse( DefaultTwoPartValue, Format, out TwoPartNumbering twoPartValue ) )
							return twoPartValue;
						else
							return null;

					case NumberingType.Semantic:
						if( SemanticNumbering.TryParse( DefaultSemanticValue, Format, out SemanticNumbering semanticValue ) )
							return semanticValue;
						else
							return null;
					case NumberingType.Custom:
						// Custom numbering also gets the integer bounds, which IntegerMin and
						// IntegerMax read from Min and Max.
						return new CustomNumbering( DefaultCustomValue, Format, IntegerMin, IntegerMax );
					default:
						return null;
				}
			}
		}

		/// <summary>
		/// Exposes the serialized Min as the lower integer bound used by Custom numbering.
		/// </summary>
		public override int IntegerMin
		{
			get
			{
				return Min;
			}
		}

		public override int IntegerMax
		{
			get
			{
				return Max;
			}
		}

		/// <summary>
		/// Per the help text, decrementing past this bound wraps around to Max; defaults to 0.
		/// </summary>
		[DataMember( Order = 11, Name = "IntegerMin" )]
		[JsonConfIntegerEditor(
			Label = "Min integer value",
			HelpText = "Minimum value of integer part of version. Decrementing maximum value will overflow to maximum value.",
			DefaultValue = 0,
			Hidden = true,
			ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }"
		)]
		public int Min { get; set; } = 0;

		/// <summary>
		/// Incrementing past this bound wraps around to Min; defaults to Int32.MaxValue.
		/// </summary>
		[DataMember( Order = 12, Name = "IntegerMax" )]
		[JsonConfIntegerEditor(
			Label = "Max integer value",
			HelpText = "Maximum value of integer part of version. Incrementing maximum value will overflow to minimum value.",
			DefaultValue = Int32.MaxValue,
			Hidden = true,
			ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }"
		)]
		public int Max { get; set; } = Int32.MaxValue;

		/// <summary>
		/// Every numbering built here receives NumberFormat through this property.
		/// </summary>
		[IgnoreDataMember]
		public override string Format
		{
			get
			{
				return NumberFormat;
			}
		}

		/// <summary>
		/// An empty string by default; per the help text "#" drops all leading zeros, so 0 shows as
		/// empty, while "#0" still shows 0 and "00000" turns 123 into 00123.
		/// </summary>
		[DataMember( Order = 999, Name = "NumberFormat" )]
		[JsonConfEditor(
			Label = "Integer format",
			HelpText = "Optional format specifier for integer parts of version. Two common format specifiers are # and 0." +
				"# is a digit placeholder that will remove all leading zeroes from number, and 0 is digit placeholder that will " +
				"ensure all leading zeroes are present. \nTake note that # will remove all leading zeroes from integer value, even" +
				" if the value of integer is 0. It is recommended to combine it with 0 placeholder.For example, number 123 formatted " +
				"with ##### format specifier will be displayed as 123, while formatted with 00000 specifier it will be displayed as 00123. " +
				"\nNumber 0, formatted with # format specifier will amount to an empty string, but with #0 specifier, it will be " +
				"displayed as 0.",
			IsRequired = false,
			DefaultValue = ""
		)]
		public string NumberFormat { get; set; } = "";


		/// <summary>
		/// The step as plain integer text, for example StepChange 2 gives "2".
		/// </summary>
		[IgnoreDataMember]
		public string SimpleStepChange
		{
			get
			{
				return StepChange.ToString();
			}
		}

		/// <summary>
		/// Puts the step into the chosen part and zero into the other, for example Minor with
		/// StepChange 3 gives "0.3", Major gives "3.0".
		/// </summary>
		[IgnoreDataMember]
		public string TwoPartStepChange
		{
			get
			{
				switch( TwoPartVersionPart )
				{
					case TwoPartNumberPart.Major:
						return $"{StepChange}.0";
					case TwoPartNumberPart.Minor:
						return $"0.{StepChange}";
					default:
						// Any other part value throws, which also makes VersionChangeStep throw
						// for TwoPart numbering.
						throw new ArgumentOutOfRangeException( nameof( TwoPartVersionPart ), "Invalid version part set in configuration." );
				}
			}
		}

		/// <summary>
		/// Same idea with three parts, for example Patch with StepChange 2 gives "0.0.2", Minor
		/// gives "0.2.0".
		/// </summary>
		[IgnoreDataMember]
		public string SemanticStepChange
		{
			get
			{
				switch( SemanticVersionPart )
				{
					case SemanticNumberPart.Major:
						return $"{StepChange}.0.0";
					case SemanticNumberPart.Minor:
						return $"0.{StepChange}.0";
					case SemanticNumberPart.Patch:
						return $"0.0.{StepChange}";
					default:
						throw new ArgumentOutOfRangeException( nameof( SemanticVersionPart ), "Invalid version part set in configuration." );
				}
			}
		}

		/// <summary>
		/// Step text in the notation of VersionType: one element for Simple, TwoPart and Semantic,
		/// and two for Custom, the step size followed by StepChangePartRegex, which may be null. An
		/// unknown VersionType gives null.
		/// </summary>
		[IgnoreDataMember]
		public string[] VersionChangeStep
		{
			get
			{
				switch( VersionType )
				{
					case NumberingType.Simple:
						return new string[] { SimpleStepChange };
					case NumberingType.TwoPart:
						return new string[] { TwoPartStepChange };
					case NumberingType.Semantic:
						return new string[] { SemanticStepChange };
					case NumberingType.Custom:
						return new string[] { StepChange.ToString(), StepChangePartRegex };
					default:
						return null;
				}
			}
		}


		/// <summary>
		/// Supplied by each concrete action; they decide which part moves and by how much, and feed
		/// the step-change properties above.
		/// </summary>
		public abstract SemanticNumberPart SemanticVersionPart { get; set; }
		public abstract TwoPartNumberPart TwoPartVersionPart { get; set; }
		public abstract int StepChange { get; set; }
	}
}
