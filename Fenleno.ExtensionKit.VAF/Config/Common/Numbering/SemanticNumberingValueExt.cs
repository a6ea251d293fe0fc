using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.VAF.Common.Numbering;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Numbering
{
    /// <summary>
    /// Configuration for a three-part x.y.z value, either a fixed static value or one incremented
    /// from the current value. NameMember makes the editor label each entry by its ValueType.
    /// </summary>
    [DataContract]
    [JsonConfEditor
    (
         NameMember = "ValueType"
    )]
    public class SemanticNumberingValueExt : NumberingValueExt<string>
    {
        /// <summary>
        /// Shared by both editors and both backing fields, so a fresh configuration starts at
        /// "1.0.0" for the static and the numbered case alike.
        /// </summary>
        public const string Default = "1.0.0";

        /// <summary>
        /// Defaults to Default rather than null, so a static value is produced even when the editor
        /// never set one.
        /// </summary>
        private string _staticValue = Default;

        /// <summary>
        /// Default static value.
        /// </summary>
        [DataMember(Order = 2, Name = "StaticValue")]
        [TextEditor(
            Label = "Static value",
            RegExMask = @"^\d+\.\d+\.\d+$",
            IsRequired = false,
            DefaultValue = Default,
            Hidden = true,
               ShowWhen = @".parent{._children{.key == 'ValueType' && .value == 'Static' }}"
          )]
        public override string StaticValue
        {
            get => _staticValue;
            set => _staticValue = value;
        }

        /// <summary>
        /// Used only when there is no current semantic value to increment.
        /// </summary>
        private string _semanticValue = Default;

        /// <summary>
        /// Default value used when values is not set.
        /// </summary>
        [DataMember(Order = 2, Name = "DefaultSemanticValue")]
        [TextEditor(
            Label = "Default value",
            HelpText = "Default value to use when version is not set.",
            RegExMask = @"^\d+\.\d+\.\d+$",
            IsRequired = false,
            DefaultValue = Default,
            Hidden = true,
               ShowWhen = @".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}"
          )]
        public string DefaultSemanticValue
        {
            get => _semanticValue;
            set => _semanticValue = value;
        }

        /// <summary>
        /// Increment number part.
        /// </summary>
        private SemanticNumberPart _semanticNumberPart;

        /// <summary>
        /// Increment number part.
        /// </summary>
        [DataMember(Order = 3, Name = "NumberPartIncrement")]
        [JsonConfEditor
        (
            IsRequired = false,
            Label = "Increment number part",
            HelpText = "Semantic number part to increment when calculating next value.",
            DefaultValue = SemanticNumberPart.Major,
            Hidden = true,
            ShowWhen = @".parent._children{.key == 'ValueType' && .value == 'Numbered' }"
        )]
        public SemanticNumberPart SemanticNumberPart
        {
            get => _semanticNumberPart;
            set => _semanticNumberPart = value;
        }

        /// <summary>
        /// Gets or sets value increment that will be used when calculating next value.
        /// </summary>
        private int _valueIncrement = 1;

        /// <summary>
        /// The editor mask limits StaticValue and DefaultSemanticValue to digits, but no range is
        /// checked here, so zero or negative increments reach Increment unchanged.
        /// </summary>
        [DataMember(Order = 4, Name = "ValueIncrement")]
        [JsonConfIntegerEditor
        (
            Label = "Increment value",
            IsRequired = false,
            HelpText = "Increment that will be used when calculating next value.",
            DefaultValue = 1,
            Hidden = true,
            ShowWhen = @".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}"
        )]
        public override int ValueIncrement
        {
            get => _valueIncrement;
            set => _valueIncrement = value;
        }

        [IgnoreDataMember]
        public string Increment
        {
            get
            {
                // Builds an increment string that has the step in the chosen part and zero in the
                // other two. For example, Minor with ValueIncrement 2 gives "0.2.0".
                switch (SemanticNumberPart)
                {
                    case SemanticNumberPart.Major:
                        return $"{ValueIncrement}.0.0";
                    case SemanticNumberPart.Minor:
                        return $"0.{ValueIncrement}.0";
                    case SemanticNumberPart.Patch:
                        return $"0.0.{ValueIncrement}";
                    default:
                        // Reached only if the configured part is not one of the three enum values.
                        throw new ArgumentOutOfRangeException("SemanticNumberPart", "Invalid version part set in configuration.");
                }
            }
        }


        /// <summary>
        /// Calculates static version based on configuration values.
        /// </summary>
        /// <returns>Returns calculated version.</returns>
        protected override INumbering CalculateStaticVersion()
        {
            INumbering value = null;
            // A null StaticValue yields a null result rather than a default version.
            if (StaticValue != null)
            {
                value = new SemanticNumbering(StaticValue, null);
            }

            return value;
        }

        /// <summary>
        /// Calculates next version.
        /// </summary>
        /// <param name="curr">Numbering value whose value will be used as previous number.</param>
        /// <param name="prop">Identifier of object's property whose value we are setting.</param>
        /// <returns>Returns next version.</returns>
        protected override INumbering CalculateNextVersion(INumbering curr, MFIdentifier prop)
        {
            // version refers to the same object as curr when curr is a SemanticNumbering, so the
            // caller's curr is changed in place.
            var version = curr as SemanticNumbering;

            if (curr is SemanticNumbering)
            {
                version.Increment(Increment);
            }

            // A null curr or another numbering kind falls back to a new value built from
            // DefaultSemanticValue, with no increment applied.
            if (version == null)
            {
                version = new SemanticNumbering(DefaultSemanticValue, null);
            }

            return version;
        }
    }
}
