/*
 * Describes, as serializable configuration, which object property holds a version number and how
 * to read it back as an INumbering value. VersionType picks one of four per-type property fields.
 * In the editor, each field is limited to the data types that kind of number can be stored in.
 * VersionProperty returns the field that matches the current type. GetVersionFromObject reads that
 * property from an object and builds the matching numbering, passing it the Format, IntegerMin and
 * IntegerMax values that derived classes must supply.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions.TypedValue;



namespace Fenleno.ExtensionKit.VAF.Config.Versioning.Actions.VersionManipulation
{
    [DataContract, Serializable]
    public abstract class NumberVersioningActionConfig
    {

        #region Properties
        /// <summary>
        /// Nullable so an unset choice can be told apart; a null here makes VersionProperty return
        /// null and makes GetVersionFromObject throw ArgumentNullException.
        /// </summary>
        [DataMember(Name = "VersionType", Order = 1)]
        [JsonConfEditor(
            Label = "Version type",
            HelpText = "Type of version.",
            IsRequired = true
        )]
        public NumberingType? VersionType { get; set; }

        /// <summary>
        /// Only one of the four property fields is used at a time, chosen by VersionType; Simple is
        /// the sole kind that also allows an integer property, which GetVersionFromObject reads
        /// with ToInt rather than as text.
        /// </summary>
        [DataMember(Name = "SimpleVersionProperty", Order = 2)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Version property",
            HelpText = "Property whose value will be set.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Simple' }"
        ), MFPropertyDef(
            Datatypes = new[]
            {
                MFDataType.MFDatatypeInteger,
                MFDataType.MFDatatypeText,
                MFDataType.MFDatatypeMultiLineText
            },
            Required = false,
            AllowEmpty = true)
        ]
        public MFIdentifier SimpleVersionProperty { get; set; }

        [DataMember(Name = "SemanticVersionProperty", Order = 2)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Version property",
            HelpText = "Property whose value will be set.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Semantic' }"
        ), MFPropertyDef(
            Datatypes = new[]
            {
                MFDataType.MFDatatypeText,
                MFDataType.MFDatatypeMultiLineText
            },
            Required = false,
            AllowEmpty = true)
        ]
        public MFIdentifier SemanticVersionProperty { get; set; }

        /// <summary>
        /// Custom numbers are restricted to single-line text, while Semantic also allows multi-line
        /// text.
        /// </summary>
        [DataMember(Name = "CustomVersionProperty", Order = 2)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Version property",
            HelpText = "Property whose value will be set.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }"
        ), MFPropertyDef(
            Datatypes = new[]
            {
                MFDataType.MFDatatypeText
            },
            Required = false,
            AllowEmpty = true)
        ]
        public MFIdentifier CustomVersionProperty { get; set; }

        [DataMember(Name = "TwoPartVersionProperty", Order = 3)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Version property",
            HelpText = "Property whose value will be set.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'TwoPart' }"
        ), MFPropertyDef(
            Datatypes = new[]
            {
                MFDataType.MFDatatypeText,
            },
            Required = false,
            AllowEmpty = true)
        ]
        public MFIdentifier TwoPartVersionProperty { get; set; }

        /// <summary>
        /// Number pattern handed to the TwoPart, Semantic and Custom parsers in
        /// GetVersionFromObject; the Simple case never reads it.
        /// </summary>
        [IgnoreDataMember]
        public abstract string Format { get; }

        /// <summary>
        /// Bounds read only when building a CustomNumbering; the other kinds never use them.
        /// </summary>
        [IgnoreDataMember]
        public abstract int IntegerMin { get; }

        [IgnoreDataMember]
        public abstract int IntegerMax { get; }

        [IgnoreDataMember]
        public MFIdentifier VersionProperty
        {
            get
            {
                // Maps the type to its own field, so switching VersionType in the editor changes
                // which stored identifier is used without clearing the others; a null or
                // unrecognised type yields null.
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


        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null when the object is null or the property has no usable value, and throws
        /// when VersionType is null or not one of the four known kinds.
        /// </summary>
        public virtual INumbering GetVersionFromObject(ObjVerEx obj)
        {
            if (obj == null)
                return null;

            // The lookup runs before the type is checked; a missing property leaves property null,
            // which the null-conditional reads below turn into a null result.
            var success = obj.TryGetProperty(this.VersionProperty, out var property);

            switch (VersionType)
            {
                case NumberingType.Simple:
                    // When ToInt yields 7 the result is SimpleNumbering(7); when it yields null
                    // the result is null.
                    var intVal = property?.TypedValue?.ToInt();
                    return intVal != null
                        ? new SimpleNumbering(intVal.Value)
                        : null;
                case NumberingType.TwoPart:
                    var twoPart = property?.GetValueAsUnlocalizedText();
                    // Text that is null, empty or only whitespace counts as no version and returns
                    // null instead of being parsed against Format.
                    return !string.IsNullOrWhiteSpace(twoPart)
                        ? new TwoPartNumbering(twoPart, this.Format)
                        : null;
                case NumberingType.Semantic:
                    var semVer =  property?.GetValueAsUnlocalizedText();
                    return !string.IsNullOrWhiteSpace(semVer)
                        ? new SemanticNumbering(semVer, this.Format)
                        : null;
                case NumberingType.Custom:
                    var customVal = property?.GetValueAsUnlocalizedText();
                    return !string.IsNullOrWhiteSpace(customVal)
                        ? new CustomNumbering(customVal, this.Format, this.IntegerMin, this.IntegerMax)
                        : null;
                // A missing type is reported as a configuration error, unlike a missing object or
                // value, which only give a null result.
                case null:
                    throw new ArgumentNullException(nameof(VersionType), "Version type not set in configuration.");
                default:
                    throw new ArgumentOutOfRangeException(nameof(VersionType), "Invalid version type set in configuration.");
            }
        }


        #endregion

    }
}
