/*
 * Configuration for a version action that steps one part of a version, binding the base
 * step-change settings to serialized names with the Increment labels. It supplies editor metadata
 * and defaults only: which part to change for TwoPart or Semantic versions, a regex for Custom
 * versions, and the step size. Each part selector is shown only when the sibling VersionType names
 * its scheme.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Numbering;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Versioning.Actions.VersionManipulation
{
    /// <summary>
    /// Mirrors the decrement action config; only labels, help text and the serialized names of the
    /// regex and step members differ.
    /// </summary>
    [DataContract]
    public class IncrementVersionActionConfig : StepChangeVersionActionConfig
    {

        /// <summary>
        /// Shown only when VersionType is TwoPart; defaults to Major both in the editor and when
        /// constructed in code.
        /// </summary>
        [DataMember(Order = 100, Name = nameof(TwoPartVersionPart))]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = TwoPartNumberPart.Major,
            Label = "Increment version part",
            HelpText = "TwoPart version part to increment when calculating next value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'TwoPart' }"
        )]
        public override TwoPartNumberPart TwoPartVersionPart { get; set; } = TwoPartNumberPart.Major;

        /// <summary>
        /// Shown only when VersionType is Semantic; defaults to Major.
        /// </summary>
        [DataMember(Order = 100, Name = nameof(SemanticVersionPart))]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = SemanticNumberPart.Major,
            Label = "Increment version part",
            HelpText = "Semantic version part to increment when calculating next value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Semantic' }"
        )]
        public override SemanticNumberPart SemanticVersionPart { get; set; } = SemanticNumberPart.Major;

        /// <summary>
        /// Serialized as IncrementPartRegex; shown for Custom versions and null until configured.
        /// </summary>
        [DataMember(Order = 101, Name = "IncrementPartRegex")]
        [JsonConfEditor(
            IsRequired = false,
            HelpText = "Increment part regex.",
            Label = "Increment part regex",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }"
        )]
        public override string StepChangePartRegex { get; set; }

        /// <summary>
        /// Serialized as Increment, defaults to 1 and is shown for every version scheme.
        /// </summary>
        [DataMember(Order = 101, Name = "Increment")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = 1,
            HelpText = "Value of increment.",
            Label = "Increment value"
        )]
        public override int StepChange { get; set; } = 1;
    }
}
