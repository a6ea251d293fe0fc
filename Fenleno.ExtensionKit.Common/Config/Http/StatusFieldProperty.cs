using MFiles.VAF.Configuration;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Common.Config.Http
{
    /// <summary>
    /// Extension to standard StatusFieldProperty class with Property identifier.
    /// </summary>
    [DataContract]
    public class StatusFieldProperty : TargetProperty
    {
        /// <summary>
        /// Target of search on match by Properties.
        /// </summary>
        [DataMember(Order = 1, Name = "Field")]
        [JsonConfEditor(IsRequired = true, HelpText = "Status field or property condition. \nChoose whether you want to match data from word with target objects by status field or by property from row mapping.")]
        public StatusFieldTypeExt Field { get; set; }

        /// <summary>
        /// Id of property that should match with word property.
        /// </summary>
        [DataMember(Order = 23, Name = "Property")]
        [JsonConfEditor(Label = "Property", Hidden = true, ShowWhen = ".parent._children{.key == 'Field' && .value == 'Property' }")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public MFIdentifier Property { get; set; } = new MFIdentifier();
    }
}
