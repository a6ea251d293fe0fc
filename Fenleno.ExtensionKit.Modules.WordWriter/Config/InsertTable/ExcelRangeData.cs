using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertTable
{
    using Fenleno.ExtensionKit.Common;
    using MFiles.VAF.Configuration;

    /// <summary>
    /// This class is used for configuring [InsertTable] action with type <see cref="InsertTableActionDataSource.ExcelRange"/>
    /// </summary>
    [DataContract]
    public class ExcelRangeData
    {
        /// <summary>
        /// Name of excel sheet
        /// </summary>
        [DataMember(Order = 0, Name = "ExcelSheet")]
        [JsonConfEditor(
            Label = "Excel sheet name",
            IsRequired = true,
            HelpText = "Name of excel sheet where data is located."
        )]
        public ExcelSheetConfig ExcelSheet { get; set; }

        /// <summary>
        /// Start cell of data range
        /// </summary>
        [DataMember(Order = 1, Name = "StartCell")]
        [JsonConfEditor(
            Label = "Range start cell",
            IsRequired = true,
            HelpText = "Range start cell, eq. A1",
            RegExMask = @"^[A-Z]+\d+$"
        )]
        public string StartCell { get; set; }

        /// <summary>
        /// End cell of data range
        /// </summary>
        [DataMember(Order = 4, Name = "EndCell")]
        [JsonConfEditor(
            Label = "Range end cell",
            HelpText = "Range end cell, eq. C3",
            RegExMask = @"^[A-Z]+\d+$"
        )]
        public string EndCell { get; set; }

        /// <summary>
        /// Flag on whether the data contains header or not.
        /// </summary>
        [DataMember(Order = 5, Name = "HasHeader")]
        [JsonConfEditor(
            Label = "Data has header", DefaultValue = true,
            HelpText = "Whether data range contains header row."
        )]
        public bool HasHeader { get; set; } = true;
    }
}
