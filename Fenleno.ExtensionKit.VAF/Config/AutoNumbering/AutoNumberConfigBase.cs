/*
 * Holds the shared part of an auto-numbering setup: the chosen numbering type and, for each type,
 * the vault property that receives the number. The nullable type drives both derived members,
 * Property and DataType, so they agree: Simple pairs the integer property with the integer data
 * type, and Semantic pairs the text property with the text data type. Both property identifiers
 * are stored and serialized, though the editor shows only the one matching the type. The derived
 * members are marked IgnoreDataMember and computed on each read. AutoNumberConfig and
 * AutoNumberConfigExt extend this class with the value settings for each type.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using MFD = MFilesAPI.MFDataType;
using Fenleno.ExtensionKit.VAF.Common.Numbering;

namespace Fenleno.ExtensionKit.VAF.Config.AutoNumbering
{
    /// <summary>
    /// Members are serialized under their DataMember Name values, so renaming a Name changes the
    /// key under which saved configuration is read.
    /// </summary>
    [DataContract]
    public class AutoNumberConfigBase
    {
        /// <summary>
        /// Type of numbering used.
        /// </summary>
        private NumberingType? _type = null;

        /// <summary>
        /// Type of numbering used.
        /// </summary>
        [DataMember(Order = 1, Name = "NumberingType")]
        [JsonConfEditor
        (
            Label = "Numbering type",
            HelpText = "Type of auto numbering: \nSimple - plain old integer numbering. \nSemantic - a semantic number consists of three parts, written in the form of x.y.z where x, y and z are integers representing major, minor and patch version numbers respectively.",
            IsRequired = true
        )]
        public NumberingType? NumberingType { get => this._type; set => this._type = value; }

        /// <summary>
        /// Property whose will be set.
        /// </summary>
        private MFiles.VAF.Configuration.MFIdentifier _simpleNumberingProp;

        /// <summary>
        /// Property whose will be set.
        /// </summary>
        [DataMember(Order = 2, Name = "SimpleNumberingProperty")]
        [JsonConfEditor
        (
            Label = "Property",
            HelpText = "Property whose value will be set.",
            IsRequired = false,
            ShowWhen = @".parent._children{.key == 'NumberingType' && .value == 'Simple' }",
            Hidden = true
        )]
        [MFPropertyDefAttribute(
            Datatypes = new MFD[] { MFD.MFDatatypeInteger },
            Required = false,
            AllowEmpty = true
        )]
        public MFiles.VAF.Configuration.MFIdentifier SimpleNumberingProperty
        {
            // Kept even while NumberingType is Semantic; only the Property switch decides which
            // identifier is used.
            get => this._simpleNumberingProp;
            set => this._simpleNumberingProp = value;
        }

        /// <summary>
        /// Property whose will be set.
        /// </summary>
        private MFiles.VAF.Configuration.MFIdentifier _semanticNumberingProp;

        /// <summary>
        /// Property whose will be set.
        /// </summary>
        [DataMember(Order = 2, Name = "SemanticNumberingProperty")]
        [JsonConfEditor
        (
            Label = "Property",
            HelpText = "Property whose value will be set.",
            IsRequired = false,
            ShowWhen = @".parent._children{.key == 'NumberingType' && .value == 'Semantic' }",
            Hidden = true
        )]
        [MFPropertyDefAttribute(
            Datatypes = new MFD[] { MFD.MFDatatypeText },
            Required = false,
            AllowEmpty = true
        )]
        public MFiles.VAF.Configuration.MFIdentifier SemanticNumberingProperty
        {
            // Both property identifiers share Order = 2; only their names tell them apart in the
            // serialized data.
            get => this._semanticNumberingProp;
            set => this._semanticNumberingProp = value;
        }


        /// <summary>
        /// Property whose will be set depending on numbering type set.
        /// </summary>
        [IgnoreDataMember]
        public MFiles.VAF.Configuration.MFIdentifier Property
        {
            // NumberingType is read on each call, so changing the type switches the returned
            // identifier without touching either stored property.
            get
            {
                // open the NumberingType, and test
                switch (NumberingType)
                {
                    case VAF.Common.Numbering.NumberingType.Simple:
                        return SimpleNumberingProperty;
                    case VAF.Common.Numbering.NumberingType.Semantic:
                        return SemanticNumberingProperty;
                    default:
                        // Reached when NumberingType is null, which is its initial value, or holds
                        // an undefined enum value; callers then get null rather than an exception.
                        return null;
                }
            }
        }

        /// <summary>
        /// Defines what MFiles data type is required foe property selected.
        /// </summary>
        [IgnoreDataMember]
        public MFD DataType
        {
            // Mirrors the Datatypes restriction on each property's MFPropertyDefAttribute: integer
            // for Simple, text for Semantic.
            get
            {
                // open the NumberingType, and test
                switch (NumberingType)
                {
                    case VAF.Common.Numbering.NumberingType.Simple:
                        return MFD.MFDatatypeInteger;
                    case VAF.Common.Numbering.NumberingType.Semantic:
                        return MFD.MFDatatypeText;
                    default:
                        // When the type is unset, the result is MFDatatypeUninitialized, which
                        // neither property's attribute allows.
                        return MFD.MFDatatypeUninitialized;
                }
            }
        }

    }
}
