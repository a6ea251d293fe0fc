/*
 * Configures a set-version action by holding a separate value section for each numbering kind,
 * each shown in the editor only for the matching VersionType. The Value property picks the section
 * in force. The Format, IntegerMin and IntegerMax overrides read from that section, which is how
 * the base class's GetVersionFromObject gets its parsing pattern and bounds.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using Fenleno.ExtensionKit.VAF.Config.Versioning.VersioningTypes;
using Fenleno.VAF.Helpers.Extensions.MFPropertyValues.MakeValue;

namespace Fenleno.ExtensionKit.VAF.Config.Versioning.Actions.VersionManipulation
{
    [DataContract, Serializable]
    public class SetVersionActionConfig : NumberVersioningActionConfig
    {
        
        #region  Properties
        /// <summary>
        /// Each section starts as a new instance, so with a recognised VersionType, Value returns a
        /// non-null section unless that section has been set to null.
        /// </summary>
        [DataMember(Name = "SimpleValue", Order = 10)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Value",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Simple' }")]
        public virtual SimpleVersioningConfig SimpleValue { get; set; } = new SimpleVersioningConfig();

        [DataMember(Name = "SemanticValue", Order = 10)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Value",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Semantic' }")]
        public virtual SemanticVersioningConfig SemanticValue { get; set; } = new SemanticVersioningConfig();

        [DataMember(Name = "CustomValue", Order = 10)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Value",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }")]
        public virtual CustomVersioningConfig CustomValue { get; set; } = new CustomVersioningConfig();

        [DataMember(Name = "TwoPartValue", Order = 10)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Value",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'TwoPart' }")]
        public virtual TwoPartVersioningConfig TwoPartValue { get; set; } = new TwoPartVersioningConfig();

        [IgnoreDataMember]
        public override string Format
        {
            get
            {
                // Value is null when VersionType is unset or unrecognised, which makes Format null
                // too.
                var value = this.Value;

                if (value == null)
                    return null;

                return value.NumberFormat;

            }
        }

        [IgnoreDataMember]
        public override int IntegerMin {
            get
            {
                var value = this.Value;

                // Only a Custom section carries bounds; for any other kind, or when CustomValue is
                // null, the range falls back to 0 through Int32.MaxValue.
                if (value is CustomVersioningConfig customValue)
                    return customValue.IntegerMin;

                return 0;
            }
        }

        [IgnoreDataMember]
        public override int IntegerMax
        {
            get
            {
                var value = this.Value;

                if (value is CustomVersioningConfig customValue)
                    return customValue.IntegerMax;

                // Int32.MaxValue as the upper default puts no practical ceiling on non-Custom
                // kinds.
                return Int32.MaxValue;
            }
        }

        [IgnoreDataMember]
        public VersioningConfig Value
        {
            get
            {
                // Uses the same type-to-field mapping as VersionProperty in the base class, so the
                // value section and the property field always belong to the same kind.
                switch (VersionType)
                {
                    case NumberingType.Simple:
                        return this.SimpleValue;
                    case NumberingType.TwoPart:
                        return this.TwoPartValue;
                    case NumberingType.Semantic:
                        return this.SemanticValue;
                    case NumberingType.Custom:
                        return this.CustomValue;
                    default:
                        return null;
                }
            }
        }



        #endregion
    }
}
