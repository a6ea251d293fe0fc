/*
 * Holds the settings for one auto-numbering rule: the kind of numbering and the property that
 * receives the number. Each numbering kind has its own stored property identifier, and the
 * editor's ShowWhen expressions display only the one that matches NumberingType. The Property
 * getter resolves the identifier in use from the current NumberingType. The other identifiers stay
 * stored and serialized but are never read through Property.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.Numbering;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Numbering
{
    /// <summary>
    /// Base class for numbering configs
    /// </summary>
    [DataContract]
    public class NumberingConfigBase
    {
        /// <summary>
        /// Numbering type.
        /// </summary>
        [DataMember(Order = 1, Name = "NumberingType")]
        [JsonConfEditor(Label = "Numbering type", HelpText = "Type of auto numbering: \nSimple - plain old integer numbering. \nTwoPart - consists of two parts, written in the form of x.y. \nSemantic - a semantic number consists of three parts, written in the form of x.y.z where x, y and z are integers representing major, minor and patch version numbers respectively.", IsRequired = true)]
        public NumberingType? NumberingType { get => _NumberingType; set => _NumberingType = value; }
        /// <summary>
        /// Starts as null, so Property resolves to null through the default branch until a
        /// numbering type is configured.
        /// </summary>
        private NumberingType? _NumberingType = null;

        /// <summary>
        /// Property to set simple number value
        /// </summary>
        [DataMember(Order = 2, Name = "SimpleNumberingProperty")]
        [JsonConfEditor(IsRequired = false, Label = "Property", HelpText = "Property whose value will be set.", Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Simple' }")]
        [MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeInteger, MFDataType.MFDatatypeText, MFDataType.MFDatatypeMultiLineText }, Required = false, AllowEmpty = true)]
        public MFIdentifier SimpleNumberingProperty { get => _SimpleNumberingProperty; set => _SimpleNumberingProperty = value; }
        /// <summary>
        /// Simple numbering is the only kind that may target an integer property; the other kinds
        /// accept text datatypes only.
        /// </summary>
        private MFIdentifier _SimpleNumberingProperty;

        /// <summary>
        /// Property for two part number
        /// </summary>
        [DataMember(Order = 2, Name = "TwoPartNumberingProperty")]
        [JsonConfEditor(IsRequired = false, Label = "Property", HelpText = "Property whose value will be set.", Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'TwoPart' }")]
        [MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeText, MFDataType.MFDatatypeMultiLineText }, Required = false, AllowEmpty = true)]
        public MFIdentifier TwoPartNumberingProperty { get => _TwoPartNumberingProperty; set => _TwoPartNumberingProperty = value; }
        private MFIdentifier _TwoPartNumberingProperty;

        /// <summary>
        /// Property to set semantic number value
        /// </summary>
        [DataMember(Order = 2, Name = "SemanticNumberingProperty")]
        [JsonConfEditor(IsRequired = false, Label = "Property", HelpText = "Property whose value will be set.", Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Semantic' }")]
        [MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeText }, Required = false, AllowEmpty = true)]
        public MFIdentifier SemanticNumberingProperty { get => _SemanticNumberingProperty; set => _SemanticNumberingProperty = value; }
        /// <summary>
        /// Semantic and Custom numbers accept single-line text only, while TwoPart also allows
        /// multi-line text.
        /// </summary>
        private MFIdentifier _SemanticNumberingProperty;

        /// <summary>
        /// Property for custom numbering
        /// </summary>
        [DataMember(Order = 2, Name = "CustomNumberingProperty")]
        [JsonConfEditor(IsRequired = false, Label = "Property", HelpText = "Property whose value will be set.", Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Custom' }")]
        [MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeText }, Required = false, AllowEmpty = true)]
        public MFIdentifier CustomNumberingProperty { get => _CustomNumberingProperty; set => _CustomNumberingProperty = value; }
        private MFIdentifier _CustomNumberingProperty;

        /// <summary>
        /// Associated numbering property
        /// </summary>
        [IgnoreDataMember]
        public MFIdentifier Property
        {
            // Example: with NumberingType set to TwoPart, the getter returns
            // TwoPartNumberingProperty even if SimpleNumberingProperty also holds an identifier.
            get
            {
                switch (NumberingType)
                {
                    case VAF.Common.Numbering.NumberingType.Simple:
                        return SimpleNumberingProperty;
                    case VAF.Common.Numbering.NumberingType.TwoPart:
                        return TwoPartNumberingProperty;
                    case VAF.Common.Numbering.NumberingType.Semantic:
                        return SemanticNumberingProperty;
                    case VAF.Common.Numbering.NumberingType.Custom:
                        return CustomNumberingProperty;
                    // Reached when NumberingType is null or holds an enum value that has no case
                    // here.
                    default:
                        return null;
                }
            }
        }
    }
}
