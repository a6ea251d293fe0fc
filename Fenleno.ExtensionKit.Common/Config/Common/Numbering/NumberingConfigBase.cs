/*
 * Serializable settings that choose a numbering type and the property that receives the number.
 * Each type has its own property field with its own allowed data types, and the configuration
 * editor shows a field only when NumberingType matches it. The Property getter returns whichever
 * field belongs to the current type, so callers need not know about the separate fields.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Numbering;

namespace Fenleno.ExtensionKit.Common.Config.Common.Numbering
{
	[DataContract()]
	public class NumberingConfigBase
	{
		/// <summary>
		/// Nullable, so a missing value is possible; Property then falls to its default case and
		/// returns null.
		/// </summary>
		[DataMember(Order = 1, Name = "NumberingType"), JsonConfEditor(Label = "Numbering type", 
			HelpText = "Type of auto numbering: \nSimple - plain old integer numbering. \nTwoPart - consists of two parts, written in the form of x.y. \nSemantic - a semantic number consists of three parts, written in the form of x.y.z where x, y and z are integers representing major, minor and patch version numbers respectively.", 
            IsRequired = true)]
		public NumberingType? NumberingType { get; set; }

		/// <summary>
		/// Only Simple accepts an integer property; the other types allow text only, and Semantic
		/// and Custom allow only single-line text.
		/// </summary>
		[DataMember(Order = 2, Name = "SimpleNumberingProperty"), MFPropertyDef(Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeInteger, MFilesAPI.MFDataType.MFDatatypeText, MFilesAPI.MFDataType.MFDatatypeMultiLineText }, Required = false, AllowEmpty = true),
			 JsonConfEditor(IsRequired = false, Label = "Property", HelpText = "Property whose value will be set.",
			 Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Simple' }")]
		public MFIdentifier SimpleNumberingProperty { get; set; }

		[DataMember(Order = 2, Name = "TwoPartNumberingProperty"), MFPropertyDef(Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeText, MFilesAPI.MFDataType.MFDatatypeMultiLineText }, Required = false, AllowEmpty = true),
			 JsonConfEditor(IsRequired = false, Label = "Property", HelpText = "Property whose value will be set.",
			 Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'TwoPart' }")]
		public MFIdentifier TwoPartNumberingProperty { get; set; }

		[DataMember(Order = 2, Name = "SemanticNumberingProperty"), MFPropertyDef(Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeText }, Required = false, AllowEmpty = true),
			 JsonConfEditor(IsRequired = false, Label = "Property", HelpText = "Property whose value will be set.",
			 Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Semantic' }")]
		public MFIdentifier SemanticNumberingProperty { get; set; }

		[DataMember(Order = 2, Name = "CustomNumberingProperty"), MFPropertyDef(Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeText }, Required = false, AllowEmpty = true),
			 JsonConfEditor(IsRequired = false, Label = "Property", HelpText = "Property whose value will be set.",
			 Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Custom' }")]
		public MFIdentifier CustomNumberingProperty { get; set; }

		/// <summary>
		/// Computed from the fields below and left out of the serialized configuration.
		/// </summary>
		[IgnoreDataMember()]
		public MFIdentifier Property
		{
			get
			{
				// Example: with NumberingType = TwoPart, TwoPartNumberingProperty is returned even
				// when SimpleNumberingProperty also holds a value; fields for other types are
				// ignored.
				switch (NumberingType)
				{
					case ExtensionKit.Common.Numbering.NumberingType.Simple:
						return SimpleNumberingProperty;
					case ExtensionKit.Common.Numbering.NumberingType.TwoPart:
						return TwoPartNumberingProperty;
					case ExtensionKit.Common.Numbering.NumberingType.Semantic:
						return SemanticNumberingProperty;
                    case ExtensionKit.Common.Numbering.NumberingType.Custom:
                        return CustomNumberingProperty;
                    // A null NumberingType or any unlisted enum value gives null, and
                    // GroupingSearchConditions returns null when given a null prop.
                    default:
						return null;
				}
			}
		}
	}
}
