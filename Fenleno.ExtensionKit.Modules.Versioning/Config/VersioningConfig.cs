/*
 * Extends the shared numbering settings with one default-value block per numbering style, of which
 * the editor shows only the block matching NumberingType. All four blocks are kept and serialized
 * side by side, and switching the style does not clear the others. DefaultValue picks the block
 * for the current NumberingType and returns it through the common versioning config base type, so
 * callers need not switch on the style themselves. That common type is written fully qualified
 * because inside this namespace the bare name resolves to this class.
 */
#pragma warning disable S3442, IDE1006

using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Numbering;
using Fenleno.ExtensionKit.Common.Config.Versioning.VersioningTypes;
using Fenleno.ExtensionKit.Common.Numbering;

namespace Fenleno.ExtensionKit.Modules.Versioning.Config
{
    /// <summary>
    /// Defines the configuration used when numbering objects.
    /// </summary>
    [DataContract]
    public class VersioningConfig : NumberingConfigBase
    {
        /// <summary>
        /// Each block starts as a new instance, so an object built through the constructor has
        /// non-null defaults even for styles never configured; a setter can still replace one with
        /// null.
        /// </summary>
        private SimpleVersioningConfig _SimpleValue = new SimpleVersioningConfig();
        private SemanticVersioningConfig _SemanticValue = new SemanticVersioningConfig();
        private CustomVersioningConfig _CustomValue = new CustomVersioningConfig();
        private TwoPartVersioningConfig _TwoPartValue = new TwoPartVersioningConfig();

        /// <summary>
        /// Default value used for simple versioning.
        /// </summary>
        [DataMember(Order = 10, Name = "SimpleValue")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Property value",
            HelpText = "Property value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Simple' }")]
        public virtual SimpleVersioningConfig DefaultSimpleValue { get => _SimpleValue; set => _SimpleValue = value; }

        /// <summary>
        /// Default value used for semantic versioning.
        /// </summary>
        [DataMember(Order = 10, Name = "SemanticValue")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Property value",
            HelpText = "Property value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Semantic' }")]
        public virtual SemanticVersioningConfig DefaultSemanticValue { get => _SemanticValue; set => _SemanticValue = value; }

        /// <summary>
        /// Default value used for custom versioning.
        /// </summary>
        [DataMember(Order = 10, Name = "CustomValue")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Property value",
            HelpText = "Property value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Custom' }")]
        public virtual CustomVersioningConfig DefaultCustomValue { get => _CustomValue; set => _CustomValue = value; }

        /// <summary>
        /// Default value used for two-part versioning.
        /// </summary>
        [DataMember(Order = 10, Name = "TwoPartValue")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Property value",
            HelpText = "Property value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'TwoPart' }")]
        public virtual TwoPartVersioningConfig DefaultTwoPartValue { get => _TwoPartValue; set => _TwoPartValue = value; }

        /// <summary>
        /// Gets the default value property configuration config.
        /// </summary>
        [IgnoreDataMember]
        public Fenleno.ExtensionKit.Common.Config.Versioning.VersioningTypes.VersioningConfig DefaultValue
        {
            // Computed on every read and excluded from serialization; it returns the same instance
            // held by the backing field, so edits made through it change the stored block.
            get
            {
                // For example, NumberingType Semantic returns DefaultSemanticValue even when the
                // other three blocks also hold values, and changing NumberingType later changes
                // the result without touching any stored block.
                switch (NumberingType)
                {
                    case Fenleno.ExtensionKit.Common.Numbering.NumberingType.Simple:
                        return DefaultSimpleValue;
                    case Fenleno.ExtensionKit.Common.Numbering.NumberingType.TwoPart:
                        return DefaultTwoPartValue;
                    case Fenleno.ExtensionKit.Common.Numbering.NumberingType.Semantic:
                        return DefaultSemanticValue;
                    case Fenleno.ExtensionKit.Common.Numbering.NumberingType.Custom:
                        return DefaultCustomValue;
                    // Any other NumberingType value yields null, so callers get no default and
                    // have to check for it.
                    default:
                        return null;
                }
            }
        }
    }
}
