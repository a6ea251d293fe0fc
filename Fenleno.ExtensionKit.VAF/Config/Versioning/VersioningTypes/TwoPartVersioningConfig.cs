/*
 * Configures a two-part major.minor version value for an M-Files property, either as a fixed value
 * or computed by incrementing. CalculateStaticVersion builds a TwoPartNumbering from StaticValue.
 * GetMaxFromVault searches the vault with GroupingSearchConditions and keeps the highest parseable
 * property value. Next increments a given TwoPartNumbering by the Increment string, built from
 * IncrementPart and ValueIncrement. If none is given, Next falls back to DefaultTwoPartValue.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Numbering;

namespace Fenleno.ExtensionKit.VAF.Config.Versioning.VersioningTypes
{
    [DataContract]
    [JsonConfEditor(NameMember = "ValueType")]
    public class TwoPartVersioningConfig
        : VersioningConfig<string>
    {
        public const string Default = "1.0";

        /// <summary>
        /// The editor hides this field when ValueType is Numbered. The mask accepts digits, a dot
        /// and digits, such as "2.5".
        /// </summary>
        [DataMember(Order = 1, Name = "StaticValue")]
        [TextEditor(Label = "Static value", RegExMask = @"^\d+\.\d+$", IsRequired = false, DefaultValue = Default, Hidden = false, HideWhen = ".parent{._children{.key == 'ValueType' && .value == '" + nameof(VersioningValueType.Numbered) + "' }}")]
        public override string StaticValue { get; set; } = Default;

        /// <summary>
        /// Shown only for Numbered. Next returns it unincremented when it gets no TwoPartNumbering.
        /// </summary>
        [DataMember(Order = 2, Name = "DefaultTwoPartValue")]
        [TextEditor(Label = "Default value", HelpText = "Default value to use none found in vault.",  RegExMask = @"^\d+\.\d+$", IsRequired = false, DefaultValue = Default, Hidden = true, ShowWhen = ".parent{._children{.key == 'ValueType' && .value == '" + nameof(VersioningValueType.Numbered) + "' }}")]
        public string DefaultTwoPartValue { get; set; } = Default;


        /// <summary>
        /// Defaults to Major, so an unconfigured setting bumps the first part.
        /// </summary>
        TwoPartNumberPart increment = TwoPartNumberPart.Major;
        [DataMember(Order = 11, Name = "NumberPartIncrement")]
        [JsonConfEditor(IsRequired = false, DefaultValue = TwoPartNumberPart.Major, Label = "Increment version part", HelpText = "Version part that will be incremented when calculating numbered value from max value in vault or default value.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == '" + nameof(VersioningValueType.Numbered) + "' } }")]
        public TwoPartNumberPart IncrementPart
        {
            get { return increment; }
            set { increment = value; }
        }

        int valueIncrement = 1;
        [DataMember(Order = 12, Name = "ValueIncrement")]
        [JsonConfIntegerEditor(Label = "Increment value", IsRequired = false, DefaultValue = 1, HelpText = "Increment that will be applied when calculating numbered value from max value in vault or default value.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == '" + nameof(VersioningValueType.Numbered) + "' } }")]
        public int ValueIncrement
        {
            get { return valueIncrement; }
            set { valueIncrement = value; }
        }


        /// <summary>
        /// Computed from the two settings above and not serialized.
        /// </summary>
        [IgnoreDataMember]
        public string Increment
        {
            get
            {
                switch (IncrementPart)
                {
                    // With ValueIncrement 2, Major gives "2.0" and Minor gives "0.2".
                    case TwoPartNumberPart.Major:
                        return string.Format("{0}.0", ValueIncrement);
                    case TwoPartNumberPart.Minor:
                        return string.Format("0.{0}", ValueIncrement);
                    // Any value outside the two known parts, such as a cast integer, throws.
                    default:
                        throw new ArgumentOutOfRangeException("IncrementPart", "Invalid version part set in configuration.");
                }
            }
        }


        public override INumbering Next(INumbering num, ObjVerEx obj, MFIdentifier prop)
        {
            // The cast gives null for a null input or for any other INumbering type.
            var numbering = num as TwoPartNumbering;

            // Runs only when the cast succeeded. Any return value is discarded, and the same
            // instance is returned.
            numbering?.Increment(Increment);

            // The default value is used as is, without applying Increment.
            if (numbering == null)
                numbering = new TwoPartNumbering(DefaultTwoPartValue, NumberFormat);

            return numbering;
        }

        public override INumbering CalculateStaticVersion()
        {
            // A null StaticValue yields null. Any other string goes to the constructor unchecked.
            if (StaticValue != null)
                return new TwoPartNumbering(StaticValue, NumberFormat);

            return null;
        }

        public override INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            var searchByPropId = prop;

            var search = GroupingSearchConditions(obj, searchByPropId);

            // A null search gives null objVers, and the method then returns null.
            var objVers = search?.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, this.SearchTimeout);

            var version = objVers?.Select(o =>
            {
                // A missing property gives "", which fails TryParse and is dropped.
                var text = o?.GetPropertyText(searchByPropId) ?? "";
                // Parts are compared as numbers. For "1.9", "2.1" and "1.10", the result is 2.1,
                // and "1.10" ranks above "1.9".
                return System.Version.TryParse(text, out var value) ? value : null;
            })?.Where(v => v != null)?.OrderByDescending(v => v.Major)?.ThenByDescending(v => v.Minor)?.FirstOrDefault() ?? null;

            if (version != null)
            {
                // Build and revision parts of a value like "3.4.5" are discarded.
                return new TwoPartNumbering(version.Major, version.Minor, this.NumberFormat);
            }

            return null;
        }
    }
}
