using System;
using System.Linq;
using System.Runtime.Serialization;

using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using Fenleno.ExtensionKit.VAF.Config.Common.Numbering;

namespace Fenleno.ExtensionKit.VAF.Config.AutoNumbering.NumberingTypes
{
    /// <summary>
    /// Settings for major.minor numbering: which part to increase, by how much, and the starting
    /// value.
    /// </summary>
    [DataContract]
    public class TwoPartNumberingConfig : AutoNumberingConfig
    {
        #region DEFAULT TEXT VALUES

        /// <summary>
        /// This matches the initial value of defaultTwoPartValue and the editor's DefaultValue. The
        /// three should be changed together.
        /// </summary>
        public const string Default = "1.0";

        #endregion DEFAULT TEXT VALUES

        #region INTERNAL STORAGE

        /// <summary>
        /// Private storage for string property <see cref="TwoPartNumberingConfig.DefaultTwoPartValue" />.
        /// </summary>
        private string defaultTwoPartValue = "1.0";

        /// <summary>
        /// Private storage for enum property <see cref="TwoPartNumberingConfig.TwoPartNumberPart" />.
        /// </summary>
        private TwoPartNumberPart twoPartNumberPart;

        /// <summary>
        /// Private storage for integer property <see cref="TwoPartNumberingConfig.ValueIncrement" />.
        /// </summary>
        private int valueIncrement = 1;

        #endregion INTERNAL STORAGE

        #region PROPERTIES

        /// <summary>
        /// Default two part numbering value when version is not set on a property.
        /// </summary>
        [DataMember(Order = 1, Name = "DefaultTwoPartValue")]
        [TextEditor(
          Label = "Default value",
          HelpText = "Default value to use when version is not set.",
          RegExMask = "^\\d+\\.\\d+$",
          IsRequired = false,
          DefaultValue = "1.0")]
        public string DefaultTwoPartValue { get => defaultTwoPartValue; set => defaultTwoPartValue = value; }

        /// <summary>
        /// Enum value determining which part (major or minor) of <see cref="TwoPartNumberingConfig.DefaultTwoPartValue" /> to increment.
        /// </summary>
        [DataMember(Order = 3, Name = "NumberPartIncrement")]
        [JsonConfEditor(
          IsRequired = false,
          DefaultValue = TwoPartNumberPart.Major,
          Label = "Increment number part",
          HelpText = "TwoPart number part to increment when calculating next value.")]
        public TwoPartNumberPart TwoPartNumberPart { get => twoPartNumberPart; set => twoPartNumberPart = value; }

        /// <summary>
        /// Increment that will be used when calculating next value.
        /// </summary>
        [DataMember(Order = 4, Name = "ValueIncrement")]
        [JsonConfIntegerEditor(
          Label = "Increment value",
          IsRequired = false,
          DefaultValue = 1,
          HelpText = "Increment that will be used when calculating next value.")]
        public override int ValueIncrement { get => valueIncrement; set => valueIncrement = value; }

        /// <summary>
        /// Return string value used to increment version depending on property <see cref="TwoPartNumberingConfig.TwoPartNumberPart"/>.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">When part of the configured <see cref="TwoPartNumbering" /> version is not major or minor part.</exception>
        [IgnoreDataMember]
        public string Increment
        {
            get
            {
                switch (TwoPartNumberPart)
                {
                    case TwoPartNumberPart.Major:
                        // With ValueIncrement 2 this gives "2.0", which is added to the current
                        // value to step the major part.
                        return string.Format("{0}.0", ValueIncrement);
                    case TwoPartNumberPart.Minor:
                        // With ValueIncrement 3 this gives "0.3", so only the minor part steps.
                        return string.Format("0.{0}", ValueIncrement);
                    default:
                        // Only Major and Minor are valid. Any other enum value, such as an
                        // out-of-range number read from stored configuration, throws here whenever
                        // an increment is calculated.
                        throw new ArgumentOutOfRangeException("TwoPartNumberPart", "Invalid version part set in configuration.");
                }
            }
        }

        #endregion PROPERTIES

        /// <summary>
        /// Calculates next version based on <see cref="TwoPartNumberingConfig.TwoPartNumberPart" /> property - either increments minor or major part of version.
        /// </summary>
        /// <param name="curr">Current machine numbering object.</param>
        /// <returns>Calculated next <see cref="TwoPartNumbering"/> numbering object wrapped in <see cref="INumbering"/> interface.</returns>
        protected override INumbering CalculateNextVersion(INumbering curr, ObjVerEx obj, MFIdentifier prop)
        {
            // When the current value is not a TwoPartNumbering, including null, the default path
            // is taken. In that case Increment is not applied to the result of that path here.
            if (!(curr is TwoPartNumbering numberingObject))
            {
                numberingObject = GetDefaultValue(obj, prop);
            }
            else
            {
                numberingObject.Increment(Increment);
            }

            return numberingObject;
        }

        /// <summary>
        /// Method wraps logic for defaults in case there is a problem with numbering.
        /// </summary>
        /// <param name="obj">ObjVerEx used to extract property value and/or search vault for matching object.</param>
        /// <param name="prop">MFIdentifier of property with value that will be calculated.</param>
        /// <returns>Returns TwoPartNumbering object always.</returns>
        private TwoPartNumbering GetDefaultValue(ObjVerEx obj, MFIdentifier prop)
        {
            switch (StartNumberingFrom)
            {
                case StartNumberingFrom.ConfiguredValues:
                    return new TwoPartNumbering(DefaultTwoPartValue, NumberFormat);
                default:
                    var nextFromVaultSearch = GetMaxFromVault(obj, prop);
                    if (nextFromVaultSearch is null)
                    {
                        // An empty vault search falls back to the configured default, which is
                        // returned as it is and is not incremented.
                        return new TwoPartNumbering(DefaultTwoPartValue, NumberFormat);
                    }
                    // A value found in the vault is a maximum already used by another object, so
                    // it is incremented before it is returned. Otherwise the new value would equal
                    // that maximum.
                    nextFromVaultSearch.Increment(Increment);
                    return nextFromVaultSearch as TwoPartNumbering;
            }
        }

        /// <summary>
        /// Get maximum version among other objects in the vault. Version has to be configured on <see cref="MFIdentifier" /> specified relative to current version of <see cref="ObjVerEx" />.
        /// </summary>
        /// <param name="obj">Current object being evaluated.</param>
        /// <param name="prop">Version property identifier which should be used to obtain value and match results.</param>
        /// <returns>Latest INumberingObject found in the vault.</returns>
        public override INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            var searchConditions = GroupingSearchConditions(obj, prop);
            // When the grouping conditions are null, the whole chain gives null instead of
            // throwing.
            var results = searchConditions?.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, SearchTimeout)
              .Where
              (
                o => o?.ID != obj?.ID
                || o?.Type != obj?.Type
              )
              .Select
              (
                o =>
                {
                    // Only values that System.Version can parse count; text that fails to parse
                    // becomes null and is dropped below. Version.TryParse needs two to four parts,
                    // so "2.1.3" is accepted and reduced to its major and minor parts.
                    return o?.GetPropertyText(prop) is string str && Version.TryParse(str, out var v)
                    ? v
                    : null;
                }
              );
            // Sorting by major and then minor gives 2.10 above 2.9. When nothing parses, null is
            // returned, and the caller then falls back to the configured default.
            return results?.Where(v => v != null).OrderByDescending(v => v.Major).ThenByDescending(v => v.Minor).FirstOrDefault() is Version max && max != null
            ? new TwoPartNumbering(max.Major, max.Minor, NumberFormat)
            : null;
        }
    }
}
