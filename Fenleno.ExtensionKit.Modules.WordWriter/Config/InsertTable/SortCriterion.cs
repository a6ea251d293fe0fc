using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertTable
{
    using Fenleno.ExtensionKit.Common;
    using Fenleno.ExtensionKit.Common.Config.Common.Search;
    using MFiles.VAF.Configuration;

    /// <summary>
    /// This class is used for configuring sorting settings
    /// </summary>
    [DataContract]
    public class SortCriterion
    {
        /// <summary>
        /// The column to be used for sorting
        /// </summary>
        [DataMember(Order = 0, Name = "ColumnName")]
        [JsonConfEditor(Label = "Column name", HelpText = "Name of the column to sort by.")]
        public string ColumnName { get; set; }

        /// <summary>
        /// The direction of sorting
        /// </summary>
        [DataMember(Order = 1, Name = "SortDirection")]
        [JsonConfEditor(Label = "Sort direction", DefaultValue = SortType.Ascending, HelpText = "Sort direction for this column.")]
        public SortType SortDirection { get; set; }
    }
}
