/*
 * Works out semantic version numbers in the form "major.minor.patch" from vault configuration.
 * Next continues from a given SemanticNumbering or, failing that, from the highest version found
 * in the vault, and adds the configured increment to it. When neither source gives a value, it
 * returns DefaultSemanticValue without incrementing it. CalculateStaticVersion ignores the vault
 * and uses StaticValue instead. The editor attributes show StaticValue only when ValueType is not
 * 'Numbered', and show the default and increment settings only when it is.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.Config.Versioning.VersioningTypes
{
    [DataContract]
    [JsonConfEditor(NameMember = "ValueType")]
    public class SemanticVersioningConfig : VersioningConfig<string>
    {
        /// <summary>
        /// Starts at "1.0.0", so DefaultSemanticValue has a value even when the stored
        /// configuration leaves it out.
        /// </summary>
        private string _semanticDefaultValue = Default;
        public const string Default = "1.0.0";

        /// <summary>
        /// The value that will be used.
        /// </summary>
        [DataMember(Order = 1, Name = "StaticValue")]
        [TextEditor(Label = "Static value", RegExMask = @"^\d+\.\d+\.\d+$", IsRequired = false, DefaultValue = Default, Hidden = false, HideWhen = ".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}")]
        public override string StaticValue { get; set; } = Default;

        /// <summary>
        /// Used only when neither the caller nor the vault gives a prior version. The mask allows
        /// exactly three dot-separated numeric parts.
        /// </summary>
        [DataMember(Order = 2, Name = "DefaultSemanticValue")]
        [TextEditor(Label = "Default value", HelpText = "Default value to use when none found in vault.", RegExMask = @"^\d+\.\d+\.\d+$", IsRequired = false, DefaultValue = Default, Hidden = true, ShowWhen = ".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}")]
        public string DefaultSemanticValue
        {
            get { return _semanticDefaultValue; }
            set { _semanticDefaultValue = value; }
        }

        /// <summary>
        /// Version part to increment when calculating from default value or max value from vault.
        /// </summary>
        private SemanticNumberPart _versionPart;

        /// <summary>
        /// Chooses which position of the Increment string carries ValueIncrement. The other two
        /// positions are always 0.
        /// </summary>
        [DataMember(Order = 11, Name = "NumberPartIncrement")]
        [JsonConfEditor(IsRequired = false, DefaultValue = SemanticNumberPart.Major, Label = "Increment version part", HelpText = "Version part that will be incremented when calculating numbered value from max value in vault or default value.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }")]
        public SemanticNumberPart IncrementPart
        {
            get { return _versionPart; }
            set { _versionPart = value; }
        }

        /// <summary>
        /// Starts at 1, so the chosen part goes up by one unless the configuration says otherwise.
        /// </summary>
        private int _increment = 1;
        [DataMember(Order = 12, Name = "ValueIncrement")]
        [JsonConfIntegerEditor(Label = "Increment value", IsRequired = false, DefaultValue = 1, HelpText = "Increment that will be applied when calculating numbered value from max value in vault or default value.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }")]
        public int ValueIncrement
        {
            get { return _increment; }
            set { _increment = value; }
        }

        /// <summary>
        /// Computed from IncrementPart and ValueIncrement on every read and never serialized.
        /// </summary>
        [IgnoreDataMember]
        public string Increment
        {
            get
            {
                // For example, Minor with ValueIncrement 2 gives "0.2.0", and Patch with 5 gives
                // "0.0.5".
                switch (IncrementPart)
                {
                    case SemanticNumberPart.Major:
                        return $"{ValueIncrement}.0.0";
                    case SemanticNumberPart.Minor:
                        return $"0.{ValueIncrement}.0";
                    case SemanticNumberPart.Patch:
                        return $"0.0.{ValueIncrement}";
                    default:
                        // Reached only for an enum value outside the three named parts, such as an
                        // integer cast to SemanticNumberPart.
                        throw new System.ArgumentOutOfRangeException("IncrementPart", "Invalid version part set in configuration.");
                }
            }
        }

        /// <summary>
        /// Gets the next version for the specified version source based on the provided grouped metadataCard.
        /// </summary>
        /// <param name="num"></param>
        /// <param name="obj"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public override INumbering Next(INumbering num, ObjVerEx obj, MFIdentifier prop)
        {
            // If prior version exists for this metadataCard use  
            SemanticNumbering priorVersion = num as SemanticNumbering ?? GetMaxFromVault(obj, prop) as SemanticNumbering;

            // Increment version
            if (priorVersion != null)
                priorVersion.Increment(Increment);

            // Increment is called on the same object that was passed in or read from the vault,
            // because the cast makes no copy. The default is returned as it is, so the first
            // number is exactly DefaultSemanticValue.
            return priorVersion ?? new SemanticNumbering(DefaultSemanticValue, NumberFormat);
        }

        public override INumbering CalculateStaticVersion()
        {
            // A null StaticValue gives null, not "1.0.0".
            if (StaticValue != null)
                return new SemanticNumbering(StaticValue, NumberFormat);
            return null;
        }

        public override INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            MFIdentifier numberingProperty = prop;

            // With no property to read, there is no vault maximum, and Next falls back to the
            // default value.
            if (numberingProperty == null)
                return null;

            MFiles.VAF.Common.MFSearchBuilder search = GroupingSearchConditions(obj, numberingProperty);

            // A null search builder gives a null list, so highestVal stays null and the method
            // returns null.
            List<ObjVerEx> objects = search?.FindEx(MFSearchFlags.MFSearchFlagReturnLatestVisibleVersion, false, 0, this.SearchTimeout);
            Version highestVal = objects?.Select(o => {
                // If no prop data return null
                if (o == null) return null;
                // Missing text becomes an empty string, which Version.TryParse rejects, so that
                // object is skipped.
                string value = o.GetPropertyText(numberingProperty) ?? "";

                Version parsed;
                // Check if valid version value
                if (!Version.TryParse(value, out parsed))
                    return null;
                return parsed;
            })
                .Where(v => v != null)
                .OrderByDescending(v => v.Major)
                .ThenByDescending(v => v.Minor)
                .ThenByDescending(v => v.Build)
                .FirstOrDefault();

            // Reached when nothing in the vault parsed as a version.
            if (highestVal == null)
                return null;

            // The parts are compared numerically, so "1.10.0" beats "1.9.5". Version.Build becomes
            // the patch part, and Revision is ignored.
            return new SemanticNumbering(highestVal.Major, highestVal.Minor, highestVal.Build, NumberFormat);
        }
    }
}
