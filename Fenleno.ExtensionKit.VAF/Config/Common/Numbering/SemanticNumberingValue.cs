using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using Fenleno.ExtensionKit.VAF.Config.Common.Numbering;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Numbering
{
    /// <summary>
    /// Config class for Semantic numbering value type
    /// Uses semantic abstractions for calculation versions - MAJOR.MINOR.PATCH.
    /// </summary>
    [DataContract]
    public class SemanticNumberingValue : NumberingValue
    {
        /// <summary>
        /// Default version for first version of numbered value
        /// </summary>
        public const string Default = "1.0.0";

        /// <summary>
        /// Default version for first version of numbered value.
        /// </summary>
        [DataMember(Order = 2, Name = "DefaultSemanticValue")]
        [TextEditor(Label = "Default value", HelpText = "Default value to use when version is not set.", 
            RegExMask = @"^\d+\.\d+\.\d+$", IsRequired = false, DefaultValue = Default)]
        public string DefaultSemanticValue
        {
            get => defaultVersion;
            set => defaultVersion = value;
        }

        SemanticNumberPart semanticNumberPart;

        /// <summary>
        /// Semantic version part to increment.
        /// </summary>
        [DataMember(Order = 3, Name = "NumberPartIncrement")]
        [JsonConfEditor(IsRequired = false, DefaultValue = SemanticNumberPart.Major,
            Label = "Increment number part", HelpText = "Semantic number part to increment when calculating next value.")]
        public SemanticNumberPart SemanticNumberPart
        {
            get => semanticNumberPart;
            set => semanticNumberPart = value;
        }

        /// <summary>
        /// The default of 1 also applies when the field is absent from serialized configuration
        /// only if the serializer keeps field initializers, so the editor default repeats it.
        /// </summary>
        int valueIncrement = 1;

        /// <summary>
        /// Numeric increment for version part to increment in semantic value.
        /// </summary>
        [DataMember(Order = 4, Name = "ValueIncrement")]
        [JsonConfIntegerEditor(
            Label = "Increment value", IsRequired = false, DefaultValue = 1,
            HelpText = "Increment that will be used when calculating next value.")]
        public override int ValueIncrement
        {
            get => valueIncrement;
            set => valueIncrement = value;
        }

        /// <summary>
        /// Semantic version increment.
        /// </summary>
        [IgnoreDataMember]
        public string Increment
        {
            get
            {
                switch (SemanticNumberPart)
                {
                    // With ValueIncrement 2, Major gives "2.0.0", Minor gives "0.2.0" and Patch
                    // gives "0.0.2". The resulting string is passed to
                    // SemanticNumbering.Increment.
                    case SemanticNumberPart.Major: return $"{ValueIncrement}.0.0";
                    case SemanticNumberPart.Minor: return $"0.{ValueIncrement}.0";
                    case SemanticNumberPart.Patch: return $"0.0.{ValueIncrement}";

                    // Values outside the three parts, for example from a hand-edited
                    // configuration, throw here when the next value is calculated.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(SemanticNumberPart), "Invalid version part set in configuration.");
                }
            }
        }

        /// <summary>
        /// Calculation for new version MAJOR.MINOR.PATCH
        /// </summary>
        /// <param name="curr">Semantic numbering object containing current version.</param>
        /// <param name="prop">Target property to save calculated value.</param>
        /// <returns>Semantic numbering object with new calculated value.</returns>
        protected override INumbering CalculateNextVersion(INumbering curr, MFIdentifier prop)
        {
            // Anything that is not a SemanticNumbering, including null, is treated as having no
            // current version.
            var result = curr as SemanticNumbering;

            if (result is SemanticNumbering v)
                v.Increment(Increment);
            else
                result = new SemanticNumbering(DefaultSemanticValue, null);

            return result;
        }

        /// <summary>
        /// The configured default must match MAJOR.MINOR.PATCH per the editor mask, for example
        /// "2.5.0".
        /// </summary>
        string defaultVersion = Default;
    }
}
