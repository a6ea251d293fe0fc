/*
 * Configures auto-numbering whose values are two dot-separated numbers such as "1.0".
 * CalculateNextVersion increments a current TwoPartNumbering by the Increment text built from
 * TwoPartNumberPart and ValueIncrement. When there is no usable current value, GetDefaultValue
 * picks a start value instead: DefaultTwoPartValue, or in Vault mode the highest value found by
 * GetMaxFromVault among other objects matched by GroupingSearchConditions, incremented once. Every
 * new TwoPartNumbering is created with NumberFormat.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Numbering;
using Fenleno.ExtensionKit.Common.Numbering;

namespace Fenleno.ExtensionKit.Common.Config.AutoNumbering.NumberingTypes
{
    [DataContract]
    public class TwoPartNumberingConfig : AutoNumberingTypeConfig
    {
        /// <summary>
        /// A constant, so the same text can both seed the field and serve as the editor attribute's
        /// DefaultValue, which must be a compile-time constant.
        /// </summary>
        public const string Default = "1.0";

        /// <summary>
        /// Default value to use for version when version is not set.
        /// </summary>
        private string defaultTwoPartValue = Default;
        /// <summary>
        /// The editor mask accepts only digits, a dot and digits, such as "1.0" or "12.3".
        /// </summary>
        [DataMember(Order = 1, Name = nameof(DefaultTwoPartValue))]
        [TextEditor(Label = "Default value",
            HelpText = "Default value to use when version is not set.",
            RegExMask = @"^\d+\.\d+$",
            IsRequired = false,
            DefaultValue = Default)]
        public string DefaultTwoPartValue
        {
            get => defaultTwoPartValue;
            set => defaultTwoPartValue = value;
        }

        /// <summary>
        /// Two part number part which should be incremented when calculating next value.
        /// </summary>
        private TwoPartNumberPart twoPartNumberPart = TwoPartNumberPart.Major;
        /// <summary>
        /// Serialized as NumberPartIncrement, so the stored key stays the same if the property is
        /// renamed.
        /// </summary>
        [DataMember(Order = 3, Name = "NumberPartIncrement")]
        [JsonConfEditor(IsRequired = false, DefaultValue = TwoPartNumberPart.Major, Label = "Increment number part", HelpText = "TwoPart number part to increment when calculating next value.")]
        public TwoPartNumberPart TwoPartNumberPart
        {
            get => twoPartNumberPart;
            set => twoPartNumberPart = value;
        }

        /// <summary>
        /// Increment value to use when calculating next value.
        /// </summary>
        private int valueIncrement = 1;
        [DataMember(Order = 4, Name = "ValueIncrement")]
        [JsonConfIntegerEditor(Label = "Increment value", IsRequired = false, DefaultValue = 1, HelpText = "Increment that will be used when calculating next value.")]
        public override int ValueIncrement
        {
            get => valueIncrement;
            set => valueIncrement = value;
        }

        /// <summary>
        /// Gets the increment based on the version part.
        /// </summary>
        [IgnoreDataMember]
        public string Increment
        {
            // Builds the text passed to Increment: Major with ValueIncrement 2 gives "2.0", Minor
            // gives "0.2". Any other value, such as an integer cast into the enum, reaches the
            // throw.
            get
            {
                switch (TwoPartNumberPart)
                {
                    case TwoPartNumberPart.Major: return string.Format("{0}.0", ValueIncrement);
                    case TwoPartNumberPart.Minor: return string.Format("0.{0}", ValueIncrement);
                }

                throw new ArgumentOutOfRangeException("TwoPartNumberPart", "Invalid version part set in configuration.");
            }
        }

        /// <inheritdoc/>
        protected override INumbering CalculateNextVersion(INumbering curr, ObjVerEx obj, MFIdentifier prop)
        {
            // A TwoPartNumbering is incremented in place and returned as the same instance; a null
            // or differently typed value falls back to a start value.
            var twoPartNumbering = curr as TwoPartNumbering;
            if (twoPartNumbering != null)
                twoPartNumbering.Increment(Increment);
            else
                twoPartNumbering = GetDefaultValue(obj, prop);

            return twoPartNumbering;
        }

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <param name="obj">Object for which a new version is being calculated.</param>
        /// <param name="prop">Property def.</param>
        /// <returns>Default value.</returns>
        private TwoPartNumbering GetDefaultValue(ObjVerEx obj, MFIdentifier prop)
        {
            switch (StartNumberingFrom)
            {
                case StartNumberingFrom.DefaultValue:
                    return new TwoPartNumbering(DefaultTwoPartValue, NumberFormat);

                // In Vault mode the found maximum, say 1.4, receives the Increment text, for
                // example "0.1". If nothing parsable is found, control breaks to the default value
                // below, as it does for any other mode.
                case StartNumberingFrom.Vault:
                    var max = GetMaxFromVault(obj, prop);
                    if (max != default)
                    {
                        max.Increment(Increment);
                        return max as TwoPartNumbering;
                    }
                    break;
            }

            return new TwoPartNumbering(DefaultTwoPartValue, NumberFormat);
        }

        /// <summary>
        /// Gets the max version from vault.
        /// </summary>
        /// <param name="obj">Object for which a new version is being calculated.</param>
        /// <param name="prop">Property def.</param>
        /// <returns>Max version.</returns>
        public override INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            var search = GroupingSearchConditions(obj, prop);
            // A null search gives null results, which pass through the null-conditional chain to
            // the default return.
            var objVersions = search?.FindEx(MFSearchFlags.MFSearchFlagReturnLatestVisibleVersion, false, 0, SearchTimeout);
            // The object being numbered is excluded. Values that System.Version can't parse, such
            // as empty text or a single number like "5", are dropped. The rest are ordered
            // numerically, so 1.10 ranks above 1.9. Three- or four-part values also parse, but
            // only Major and Minor are compared and kept.
            var max = objVersions?
                .Where(o => !(o?.ID == obj?.ID && o?.Type == obj?.Type))
                .Select(o =>
                {
                    var propTextValue = o?.GetPropertyText(prop) ?? "";
                    if (Version.TryParse(propTextValue, out var version))
                    {
                        return version;
                    }
                    return null;
                })
                .Where(v => v != default)
                .OrderByDescending(v => v.Major)
                .ThenByDescending(v => v.Minor)
                .FirstOrDefault();

            if (max != default)
                return new TwoPartNumbering(max.Major, max.Minor, NumberFormat);

            return default;
        }
    }
}
