using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles.RowMappings
{
    /// <summary>
    /// One match condition for a row mapping. WordRow and WordColumn are 1-based, for example row
    /// 1, column 2. Property is read only when Field is Property. It starts as a new MFIdentifier,
    /// so it is not null when the configuration leaves it out.
    /// </summary>
    [DataContract]
    public class RowStatusFieldProperty
    {
        /// <summary>
        /// Source type for matching target objects.
        /// </summary>
        [DataMember(Order = 1, Name = "Field")]
        [JsonConfEditor(IsRequired = true, HelpText = "Status field or property condition. \nChoose whether you want to match data from word with target objects by status field or by property from row mapping.")]
        public StatusFieldTypeExt Field { get; set; }

        /// <summary>
        /// Word row from where we take data for checking match.
        /// </summary>
        [DataMember(Order = 2, Name = "WordRow")]
        [JsonConfIntegerEditor(Label = "Word row", HelpText = "Number of row for extracting word data (1, 2, 3,...)", Min = 1)]
        public int WordRow { get; set; }

        /// <summary>
        /// Word column from where we take data for checking match.
        /// </summary>
        [DataMember(Order = 3, Name = "WordColumn")]
        [JsonConfIntegerEditor(Label = "Word column index", HelpText = "Number of column for extracting word data (1, 2, 3,...)", Min = 1)]
        public int WordColumn { get; set; }

        /// <summary>
        /// Property for matching with field from Word.
        /// </summary>
        [DataMember(Order = 4, Name = "Property")]
        [JsonConfEditor(Label = "Property", Hidden = true, ShowWhen = ".parent._children{.key == 'Field' && .value == 'Property' }")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public MFIdentifier Property { get; set; } = new MFIdentifier();
    }
}
