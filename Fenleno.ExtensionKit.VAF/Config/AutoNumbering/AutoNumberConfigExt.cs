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
    /// Variant whose value settings also support static values through the Ext numbering classes.
    /// </summary>
    [DataContract]
    public class AutoNumberConfigExt : AutoNumberConfigBase
    {

        /// <summary>
        /// Contains configuration for next version used when property does not have a value.
        /// </summary>
        private SimpleNumberingValueExt _simpleDefaultValue = new SimpleNumberingValueExt();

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
        public virtual SimpleNumberingValueExt DefaultSimpleValue { get => _simpleDefaultValue; set => _simpleDefaultValue = value; }


        /// <summary>
        /// Contains semantic versioning configuration for next version used when property does not have a value.
        /// </summary>
        private SemanticNumberingValueExt _semanticDefaultValue = new SemanticNumberingValueExt();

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
        public virtual SemanticNumberingValueExt DefaultSemanticValue { get => _semanticDefaultValue; set => _semanticDefaultValue = value; }


        /// <summary>
        /// Depending on property's data type set, returns proper configration value.
        /// </summary>
        [IgnoreDataMember]
        public NumberingValue DefaultValue
        {
            // Returns only the value settings that match NumberingType. A null return means the
            // type is unset, and callers should treat it as such.
            get
            {
                // open the NumberingType, and test
                switch (NumberingType)
                {
                    case VAF.Common.Numbering.NumberingType.Simple:
                        return DefaultSimpleValue;
                    case VAF.Common.Numbering.NumberingType.Semantic:
                        return DefaultSemanticValue;
                    default:
                        return null;
                }
            }
        }

    }
}
