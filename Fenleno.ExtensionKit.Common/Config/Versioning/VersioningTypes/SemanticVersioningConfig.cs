/*
 * Configures semantic major.minor.patch version values for a property, either as a static value or
 * as a numbered value derived from the highest version already in the vault. GetMaxFromVault
 * searches the grouped objects, parses each object's property text as a Version and keeps the
 * highest. Next then applies the configured increment string to that numbering, or starts from
 * DefaultSemanticValue when it is not given a SemanticNumbering. The editor attributes hide the
 * static field and show the numbered fields when the sibling ValueType key equals 'Numbered'.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Numbering;

namespace Fenleno.ExtensionKit.Common.Config.Versioning.VersioningTypes
{
    [DataContract]
    [JsonConfEditor(NameMember = "ValueType")]
    public class SemanticVersioningConfig : VersioningConfig<string>
    {
        public const string Default = "1.0.0";

        private string _staticValue = "1.0.0";
        /// <summary>
        /// Has no initializer, so it holds the enum's zero value until configuration sets it.
        /// </summary>
        private SemanticNumberPart _incrementPart;
        private string _defaultValue = "1.0.0";
        private int _increment = 1;

        [DataMember(Order = 1, Name = "StaticValue")]
        [TextEditor(Label = "Static value",
            RegExMask = @"^\d+\.\d+\.\d+$",
            IsRequired = false,
            DefaultValue = "1.0.0",
            Hidden =  false,
            HideWhen = ".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}"
        )]
        public override string StaticValue
        {
            get { return _staticValue; }
            set { _staticValue = value; }
        }


        [DataMember(Order = 2, Name = "DefaultSemanticValue")]
        [TextEditor(Label = "Default value",
            HelpText = "Default value to use when none found in vault.",
            RegExMask = @"^\d+\.\d+\.\d+$",
            IsRequired = false,
            DefaultValue = "1.0.0",
            Hidden =  true,
            ShowWhen = ".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}"
        )]
        public string DefaultSemanticValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        [DataMember(Order = 11, Name = "NumberPartIncrement")]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = SemanticNumberPart.Major,
            Label = "Increment version part",
            HelpText = "Version part that will be incremented when calculating numbered value from max value in vault or default value.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }"
        )]
        public SemanticNumberPart IncrementPart
        {
            get { return _incrementPart; }
            set { _incrementPart = value; }
        }

        [DataMember(Order = 12, Name = "ValueIncrement")]
        [JsonConfIntegerEditor(Label="Increment value",
            IsRequired = false,
            DefaultValue = 1,
            HelpText = "Increment that will be applied when calculating numbered value from max value in vault or default value.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }"
            )]
        public int ValueIncrement
        {
            get { return _increment; }
            set { _increment = value; }
        }

        /// <summary>
        /// Derived from IncrementPart and ValueIncrement on each read, so it is kept out of the
        /// serialized configuration.
        /// </summary>
        [IgnoreDataMember]
        public string Increment
        {
            get
            {
                // Puts ValueIncrement into one position and zeros elsewhere; for example, Minor
                // with ValueIncrement 2 yields "0.2.0".
                switch (IncrementPart)
                {
                    case SemanticNumberPart.Major:
                        return $"{ValueIncrement}.0.0";
                    case SemanticNumberPart.Minor:
                        return $"0.{ValueIncrement}.0";
                    case SemanticNumberPart.Patch:
                        return $"0.0.{ValueIncrement}";
                    default:
                        // Reached by any enum value outside the three cases, so Next throws for
                        // such a configuration whenever it is given a SemanticNumbering.
                        throw new ArgumentOutOfRangeException("IncrementPart","Invalid version part set in configuration.");
                }
            }
        }

        public override INumbering Next(INumbering num, ObjVerEx obj, MFIdentifier prop)
        {
            // A null or non-semantic numbering makes the cast null, so nothing is incremented and
            // a fresh numbering is built from DefaultSemanticValue without the increment applied;
            // otherwise the passed object itself is incremented and returned.
            var semanticNumbering = num as SemanticNumbering;
            semanticNumbering?.Increment(Increment);
            return semanticNumbering ?? new SemanticNumbering(DefaultSemanticValue, NumberFormat);
        }

        public override INumbering CalculateStaticVersion()
        {
            // A null StaticValue yields null rather than falling back to the default value.
            return StaticValue != null ? new SemanticNumbering(StaticValue, NumberFormat) : null;
        }

        public override INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            // A null result from GroupingSearchConditions short-circuits the search, and the
            // method then returns null.
            var foundObjects = GroupingSearchConditions(obj, prop)?.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, SearchTimeout);

            if (foundObjects == null) return null;

            var maxVersion = foundObjects.Select(o =>
            {
                // Missing or unparsable property text gives null, and the Where clause drops it; a
                // property value that is itself null is treated as empty text.
                if (Version.TryParse(o?.GetPropertyText(prop) ?? "", out var v))
                    return v;
                return null;
            }).Where(v => v != default(Version)).OrderByDescending(v => v.Major).ThenByDescending(v => v.Minor).ThenByDescending(v => v.Build)
                .FirstOrDefault();

            // The Version's Build component is carried over as the patch number.
            return maxVersion != null ? new SemanticNumbering(maxVersion.Major, maxVersion.Minor, maxVersion.Build, NumberFormat) : null;
        }
    }
}
