/*
 * Abstract configuration that reads an object's version number from an M-Files property, using one
 * of four numbering kinds chosen by VersionType. Each kind keeps its own property field, and the
 * editor shows only the field whose ShowWhen matches the chosen type. VersionProperty picks that
 * field, and GetVersionFromObject reads the property's value and turns it into the matching
 * INumbering. Subclasses supply Format, IntegerMin and IntegerMax, which are passed to the
 * numbering constructors. Only the Custom kind receives the integer bounds.
 */
using Fenleno.ExtensionKit.Common.Numbering;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Versioning.Actions.VersionManipulation
{
	[DataContract]
	public abstract class NumberVersioningActionConfig
	{
		/// <summary>
		/// Type of numbering.
		/// </summary>
		[DataMember(Order = 1, Name = "VersionType")]
		[JsonConfEditor(Label = "Version type", HelpText = "Type of version.", IsRequired = true)]
		public NumberingType? VersionType { get; set; } = null;

		/// <summary>
		/// Property that determines the simple version.
		/// </summary>
		[DataMember(Order = 2, Name = "SimpleVersionProperty")]
		[JsonConfEditor(IsRequired = false, Label = "Version property", HelpText = "Property whose value will be set.",
			   Hidden = true, ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Simple' }")]
		[MFPropertyDef(AllowEmpty = true, Datatypes = new[]
		{
			MFDataType.MFDatatypeInteger, MFDataType.MFDatatypeText, MFDataType.MFDatatypeMultiLineText
		}, Required = false)]
		public MFIdentifier SimpleVersionProperty { get; set; } = null;

		/// <summary>
		/// Property that determines the semantic version.
		/// </summary>
		[DataMember(Order = 2, Name = "SemanticVersionProperty")]
		[JsonConfEditor(IsRequired = false, Label = "Version property", HelpText = "Property whose value will be set.",
			   Hidden = true, ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Semantic' }")]
		[MFPropertyDef(AllowEmpty = true, Datatypes = new[]
		{
			MFDataType.MFDatatypeText, MFDataType.MFDatatypeMultiLineText
		}, Required = false)]
		public MFIdentifier SemanticVersionProperty { get; set; } = null;

		/// <summary>
		/// Property that determines the custom version.
		/// </summary>
		[DataMember(Order = 2, Name = "CustomVersionProperty")]
		[JsonConfEditor(IsRequired = false, Label = "Version property", HelpText = "Property whose value will be set.",
			   Hidden = true, ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }")]
		[MFPropertyDef(AllowEmpty = true, Datatypes = new[]
		{
			MFDataType.MFDatatypeText
		}, Required = false)]
		public MFIdentifier CustomVersionProperty { get; set; } = null;

		/// <summary>
		/// Property that determines the two-part version.
		/// </summary>
		[DataMember(Order = 3, Name = "TwoPartVersionProperty")]
		[JsonConfEditor(IsRequired = false, Label = "Version property", HelpText = "Property whose value will be set.",
			   Hidden = true, ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'TwoPart' }")]
		[MFPropertyDef(AllowEmpty = true, Datatypes = new[]
		{
			MFDataType.MFDatatypeText
		}, Required = false)]
		public MFIdentifier TwoPartVersionProperty { get; set; } = null;

		/// <summary>
		/// Property that determines the version.
		/// </summary>
		[IgnoreDataMember]
		public MFIdentifier VersionProperty
		{
			get
			{
				// A null or unlisted VersionType falls to default, so VersionProperty is null
				// until a type is chosen.
				switch (VersionType)
				{
					case NumberingType.Simple:
						return SimpleVersionProperty;
					case NumberingType.TwoPart:
						return TwoPartVersionProperty;
					case NumberingType.Semantic:
						return SemanticVersionProperty;
					case NumberingType.Custom:
						return CustomVersionProperty;
					default:
						return null;
				}
			}
		}

		/// <summary>
		/// Subclasses supply the format string that each numbering constructor below receives.
		/// </summary>
		[IgnoreDataMember]
		public abstract string Format { get; }

		/// <summary>
		/// The IntegerMin and IntegerMax bounds are passed on only for NumberingType.Custom.
		/// </summary>
		[IgnoreDataMember]
		public abstract int IntegerMin { get; }
		[IgnoreDataMember]
		public abstract int IntegerMax { get; }

		public virtual INumbering GetVersionFromObject(ObjVerEx obj)
		{
			// A null object returns null before VersionType is checked, so a missing type is not
			// reported in that case.
			if (obj == null)
				return null;

			// The return value of TryGetProperty is ignored, so each case checks prop for null
			// itself.
			obj.TryGetProperty(VersionProperty, out PropertyValue prop);
			// VersionType is checked for null only after the property lookup, because the lookup
			// has already run with the VersionProperty that a null type yields.
			switch (VersionType ?? throw new ArgumentNullException("VersionType", "Version type not set in configuration."))
			{
				case NumberingType.Simple:
					// The Simple kind reads the value as an integer, not as text, so it is the
					// only kind whose property may be an integer. If prop or its TypedValue is
					// null, val stays null and the method returns null.
					var val = prop?.TypedValue != null ? ConvertToNetType.ToInt(prop.TypedValue) : default(int?);
					if (val != null)
						return new SimpleNumbering((int)val, Format);
					return null;
				case NumberingType.TwoPart:
					var twoPartText = prop?.GetValueAsUnlocalizedText();
					// Empty or whitespace-only text returns null instead of being passed to the
					// parser.
					if (!string.IsNullOrWhiteSpace(twoPartText))
						return new TwoPartNumbering(twoPartText, Format);
					return null;
				case NumberingType.Semantic:
					var semanticText = prop?.GetValueAsUnlocalizedText();
					if (!string.IsNullOrWhiteSpace(semanticText))
						return new SemanticNumbering(semanticText, Format);
					return null;
				case NumberingType.Custom:
					var customText = prop?.GetValueAsUnlocalizedText();
					if (!string.IsNullOrWhiteSpace(customText))
						return new CustomNumbering(customText, Format, IntegerMin, IntegerMax);
					return null;
				default:
					// This branch is reached only when VersionType holds a value outside the four
					// listed members, for example an integer cast to NumberingType.
					throw new ArgumentOutOfRangeException("VersionType", "Invalid version type set in configuration.");
			}
		}
	}
}
