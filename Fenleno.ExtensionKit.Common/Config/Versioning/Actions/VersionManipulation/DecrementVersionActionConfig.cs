/*
 * Configuration for a version action that steps one part of a version, binding the base
 * step-change settings to serialized names with the Decrement labels. It supplies editor metadata
 * and defaults only: which part to change for TwoPart or Semantic versions, a regex for Custom
 * versions, and the step size. The editor shows each part selector only when the sibling
 * VersionType matches its version scheme.
 */
namespace Fenleno.ExtensionKit.Common.Config.Versioning.Actions.VersionManipulation
{
    using MFiles.VAF.Configuration;
    using System.Runtime.Serialization;
    using Fenleno.ExtensionKit.Common.Numbering;

    /// <summary>
    /// Only members marked DataMember are serialized, so the overridden base properties below are
    /// stored under the names given here.
    /// </summary>
    [DataContract]
    public class DecrementVersionActionConfig: StepChangeVersionActionConfig
    {

        /// <summary>
        /// Hidden unless VersionType is TwoPart; the Major default is set both in the editor
        /// attribute and in the initializer.
        /// </summary>
        [DataMember(Order = 100, Name = nameof(TwoPartVersionPart))]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = TwoPartNumberPart.Major,
            Label = "Decrement version part",
            HelpText = "TwoPart version part to decrement when calculating next value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'TwoPart' }"
        )]
        public override TwoPartNumberPart TwoPartVersionPart { get; set; } = TwoPartNumberPart.Major;

        /// <summary>
        /// Same as the TwoPart selector, but shown only when VersionType is Semantic.
        /// </summary>
        [DataMember(Order = 100, Name = nameof(SemanticVersionPart))]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = SemanticNumberPart.Major,
            Label = "Decrement version part",
            HelpText = "Semantic version part to decrement when calculating next value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Semantic' }"
        )]
        public override SemanticNumberPart SemanticVersionPart { get; set; } = SemanticNumberPart.Major;

        /// <summary>
        /// Stored as DecrementPartRegex and shown only for Custom versions; it has no default, so
        /// it stays null unless configured.
        /// </summary>
        [DataMember(Order = 101, Name = "DecrementPartRegex")]
        [JsonConfEditor(
            IsRequired = false,
            HelpText = "Decrement part regex.",
            Label = "Decrement part regex",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }"
        )]
        public override string StepChangePartRegex { get; set; }

        /// <summary>
        /// Always visible, unlike the other settings, because it applies to every version scheme;
        /// stored as Decrement with a default of 1.
        /// </summary>
        [DataMember(Order = 101, Name = "Decrement")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = 1,
            HelpText = "Value of decrement.",
            Label = "Decrement value"
        )]
        public override int StepChange { get; set; } = 1;
    }
}
