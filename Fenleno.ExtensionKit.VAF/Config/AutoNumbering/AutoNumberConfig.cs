using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using Fenleno.ExtensionKit.VAF.Config.Common.Numbering;
using MFD = MFilesAPI.MFDataType;

namespace Fenleno.ExtensionKit.VAF.Config.AutoNumbering
{
    /// <summary>
    /// Variant that uses the plain numbering value classes, with no static option.
    /// </summary>
    [DataContract]
    public class AutoNumberConfig : AutoNumberConfigBase
    {

        /// <summary>
        /// Contains configuration for next version used when property does not have a value.
        /// </summary>
        private SimpleNumberingValue _simpleValue = new SimpleNumberingValue();

        /// <summary>
        /// Contains configuration for next version used when property does not have a value.
        /// </summary>
        [DataMember(Order = 10, Name = "SimpleValue")]
        [JsonConfEditor
        (
            Label = "Property value",
            HelpText = "Property value.",
            IsRequired = false,
            ShowWhen = @".parent._children{.key == 'NumberingType' && .value == 'Simple' }",
            Hidden = true
        )]
        public virtual SimpleNumberingValue SimpleValue { get => _simpleValue; set => _simpleValue = value; }


        /// <summary>
        /// Contains semantic versioning configuration for next version used when property does not have a value.
        /// </summary>
        private SemanticNumberingValue _semanticValue = new SemanticNumberingValue();

        /// <summary>
        /// Contains semantic versioning configuration for next version used when property does not have a value.
        /// </summary>
        [DataMember(Order = 10, Name = "SemanticValue")]
        [JsonConfEditor
        (
            Label = "Property value",
            HelpText = "Property value.",
            IsRequired = false,
            ShowWhen = @".parent._children{.key == 'NumberingType' && .value == 'Semantic' }",
            Hidden = true
        )]
        public virtual SemanticNumberingValue SemanticValue { get => _semanticValue; set => _semanticValue = value; }


        /// <summary>
        /// Depending on property's data type set, returns proper configration value.
        /// </summary>
        [IgnoreDataMember]
        public NumberingValue Value
        {
            // Picks the settings for the selected type. The other type's settings are kept but
            // ignored, and an unset type gives null.
            get
            {
                // open the NumberingType, and test
                switch (NumberingType)
                {
                    case VAF.Common.Numbering.NumberingType.Simple:
                        return SimpleValue;
                    case VAF.Common.Numbering.NumberingType.Semantic:
                        return SemanticValue;
                    default:
                        return null;
                }
            }
        }

    }
}
