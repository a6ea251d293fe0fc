using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles.ColumnMappings
{
    /// <summary>
    /// For matching target object with word column
    /// </summary>
    [DataContract]
    public class ColumnStatusFieldProperty
    {
        /// <summary>
        ///  Field enum
        /// </summary>
        [DataMember(Order = 1, Name = "Field")]
        [JsonConfEditor(IsRequired = true, HelpText = 
            "Status field or property condition. \nChoose whether you want to match data from word with target objects by status field or by property from column mapping.")]
        public StatusFieldTypeExt Field { get; set; }

        /// <summary>
        /// Number of row from which you are extracting data. E.g. Word section value form row {2}
        /// </summary>
        [DataMember(Order = 2, Name = "WordRow")]
        [JsonConfIntegerEditor(Label = "Word row", HelpText = "Number of row for extracting word data (1, 2, 3,...)", DefaultValue = 1, Min = 1)]
        public int WordRow { get; set; } = 1;

        /// <summary>
        /// Number of column from which you are extracting data
        /// </summary>
        [DataMember(Order = 3, Name = "WordColumn")]
        [JsonConfIntegerEditor(Label = "Word column index", HelpText = "Number of column for extracting word data (1, 2, 3,...)", DefaultValue = 1, Min = 1)]
        public int WordColumn { get; set; } = 1;

        /// <summary>
        /// Property if the field is set to property
        /// </summary>
        [DataMember(Order = 4, Name = @"Property")]
        [JsonConfEditor(Label = @"Property", Hidden = true, ShowWhen = ".parent._children{.key == 'Field' && .value == 'Property' }")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public MFIdentifier Property { get; set; } = new MFIdentifier();
    }
}
