using System.Runtime.Serialization;


using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using Fenleno.ExtensionKit.VAF.Config.Common.Numbering;
using Fenleno.ExtensionKit.VAF.Config.Versioning.VersioningTypes;

namespace Fenleno.ExtensionKit.VAF.Config.Versioning
{
    /// <summary>
    /// Holds one default-value block for each numbering style. The editor shows only the block
    /// whose key matches the selected NumberingType.
    /// </summary>
    [DataContract]
    public class VersioningConfig
        : NumberingConfigBase
    {
        #region INTERNAL STORAGE

        /// <summary>
        /// Private storage for class property <see cref="VersioningConfig.DefaultSimpleValue" />.
        /// </summary>
        private SimpleVersioningConfig simpleValue = new SimpleVersioningConfig();

        /// <summary>
        /// Private storage for class instance of <see cref="VersioningConfig.DefaultSemanticValue" /> property.
        /// </summary>
        private SemanticVersioningConfig semanticValue = new SemanticVersioningConfig();

        /// <summary>
        /// Private storage for class instance of <see cref="VersioningConfig.DefaultCustomValue" /> property.
        /// </summary>
        private CustomVersioningConfig customValue = new CustomVersioningConfig();

        /// <summary>
        /// Private storage for class instance of <see cref="VersioningConfig.DefaultTwoPartValue" /> property.
        /// </summary>
        private TwoPartVersioningConfig twoPartValue = new TwoPartVersioningConfig();

        #endregion INTERNAL STORAGE

        #region PROPERTIES

        /// <summary>
        /// Default simple value for this property if none is used.
        /// </summary>
        [DataMember(Order = 10, Name = "SimpleValue")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Property value",
            HelpText = "Property value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Simple' }")]
        public virtual SimpleVersioningConfig DefaultSimpleValue { get => simpleValue; set => simpleValue = value; }

        /// <summary>
        /// Default semantic value for this property if none is used.
        /// </summary>
        [DataMember(Order = 10, Name = "SemanticValue")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Property value",
            HelpText = "Property value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Semantic' }")]
        public virtual SemanticVersioningConfig DefaultSemanticValue { get => semanticValue; set => semanticValue = value; }

        /// <summary>
        /// Default custom value for this property if none is used.
        /// </summary>
        [DataMember(Order = 10, Name = "CustomValue")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Property value",
            HelpText = "Property value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Custom' }")]
        public virtual CustomVersioningConfig DefaultCustomValue { get => customValue; set => customValue = value; }

        /// <summary>
        /// Default two part value when value is not set on a propery and search in vault has not found any previous versions of documents.
        /// </summary>
        [DataMember(Order = 10, Name = "TwoPartValue")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Property value",
            HelpText = "Property value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'TwoPart' }")]
        public virtual TwoPartVersioningConfig DefaultTwoPartValue { get => twoPartValue; set => twoPartValue = value; }

        /// <summary>
        /// Return default value for this module.
        /// </summary>
        [IgnoreDataMember]
        public VersioningTypes.VersioningConfig DefaultValue
        {
            // Returns the block for the current NumberingType. Any value outside the four handled
            // cases yields null, so callers must expect null.
            get
            {
                switch (NumberingType)
                {
                    case NumberingType.Simple:
                        return DefaultSimpleValue;

                    case NumberingType.TwoPart:
                        return DefaultTwoPartValue;

                    case NumberingType.Semantic:
                        return DefaultSemanticValue;

                    case NumberingType.Custom:
                        return DefaultCustomValue;

                    default:
                        return null;
                }
            }
        }

        #endregion PROPERTIES
    }
}
