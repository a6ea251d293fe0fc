/*
 * Configures semantic major.minor.patch auto-numbering and works out the next value for a
 * property. When a current value exists it is bumped by the delta string from Increment. When
 * there is none, the start comes from the configured default or from the highest value found in
 * the vault. GetMaxFromVault uses the base class's grouping search, skips the object being
 * numbered, and ranks parsed values numerically.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonEditor;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Numbering;
using Fenleno.ExtensionKit.Common.Config.Common.Numbering;

namespace Fenleno.ExtensionKit.Common.Config.AutoNumbering.NumberingTypes
{
    [DataContract]
    public class SemanticNumberingConfig : AutoNumberingTypeConfig
    {
        public const string Default = "1.0.0";

        [DataMember(Order = 1, Name = nameof(DefaultSemanticValue))]
        [TextEditor(Label = "Default value", HelpText = "Default value to use when version is not set.",
            RegExMask = "^\\d+\\.\\d+\\.\\d+$", IsRequired = false, DefaultValue = Default)]
        public string DefaultSemanticValue { get; set; } = Default;


        /// <summary>
        /// Serialized under the key NumberPartIncrement rather than the property name, so stored
        /// configuration must use that key.
        /// </summary>
        [DataMember(Order = 3, Name = "NumberPartIncrement")]
        [JsonConfEditor(IsRequired = false, DefaultValue = SemanticNumberPart.Major, Label = "Increment number part",
            HelpText = "Semantic number part to increment when calculating next value.")]
        public SemanticNumberPart SemanticNumberPart { get; set; }

        [DataMember(Order = 4, Name = nameof(ValueIncrement))]
        [JsonConfIntegerEditor(Label = "Increment value", IsRequired = false, DefaultValue = 1, HelpText = "Increment that will be used when calculating next value.")]
        public override int ValueIncrement { get; set; } = 1;

        [IgnoreDataMember]
        public string Increment
        {
            get
            {
                // Builds a delta in version form. For example, Minor with ValueIncrement 2 gives
                // "0.2.0". Any other enum value throws, so a new part needs its own case here.
                switch (SemanticNumberPart)
                {
                    case SemanticNumberPart.Major:
                        return $"{ValueIncrement}.0.0";
                    case SemanticNumberPart.Minor:
                        return $"0.{ValueIncrement}.0";
                    case SemanticNumberPart.Patch:
                        return $"0.0.{ValueIncrement}";
                    default:
                        throw new ArgumentOutOfRangeException(nameof(SemanticNumberPart),
                            "Invalid version part set in configuration.");
                }
            }
        }

        protected override INumbering CalculateNextVersion(INumbering curr, ObjVerEx obj, MFIdentifier prop)
        {
            // A current value of any other type, or null, falls through to the default path. A
            // default value itself is never incremented.
            var semanticNumbering = curr as SemanticNumbering;

            if (semanticNumbering == null)
            {
                semanticNumbering = GetDefaultValue(obj, prop);
            }
            else
            {
                semanticNumbering.Increment(Increment);
            }

            return semanticNumbering;
        }

        private SemanticNumbering GetDefaultValue(ObjVerEx obj, MFIdentifier prop)
        {
            switch (StartNumberingFrom)
            {
                case StartNumberingFrom.DefaultValue:
                    return new SemanticNumbering(DefaultSemanticValue, NumberFormat);
                default:
                    // A vault maximum is incremented before use. If nothing is found, the
                    // configured default is returned as is.
                    var vaultDefault = GetMaxFromVault(obj, prop);

                    if (vaultDefault == null)
                        return new SemanticNumbering(DefaultSemanticValue, NumberFormat);
                    vaultDefault.Increment(Increment);

                    return vaultDefault as SemanticNumbering;
            }
        }

        public override INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            // Each pattern step must yield non-null, or the method returns null. Text that
            // System.Version cannot parse, including empty text, is dropped. Sorting is numeric,
            // so of "1.4.0" and "1.10.2" the latter wins. A two-part value such as "1.2" parses
            // with Build -1.
            if (GroupingSearchConditions(obj, prop) is var searchConditions && searchConditions != null &&
                searchConditions.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, SearchTimeout) is var results && results != null &&
                results.Where(o => o?.ID != obj?.ID || o?.Type != obj?.Type)
                    .Select(o => System.Version.TryParse(o?.GetPropertyText(prop) ?? "", out System.Version parsed) ? parsed : null)
                    .Where(v => v != null)
                    .OrderByDescending(v => v.Major)
                    .ThenByDescending(v => v.Minor)
                    .ThenByDescending(v => v.Build)
                    .FirstOrDefault() is var maxVersion && maxVersion != null)
            {
                // Version.Build maps to the patch part. Any fourth component is discarded.
                return new SemanticNumbering(maxVersion.Major, maxVersion.Minor, maxVersion.Build, NumberFormat);
            }

            return null;
        }
    }
}
