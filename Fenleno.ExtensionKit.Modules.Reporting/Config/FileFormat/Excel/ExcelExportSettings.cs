/*
 * Stores where and how tabular report data goes into an Excel workbook: the target worksheet,
 * whether to create it, the starting row and column, header inclusion and conversion of text to
 * numbers or dates. The class only holds values. Its editor attributes supply labels, defaults and
 * a lower limit of 0 on the start row and column.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Excel
{
    [DataContract]
    public class ExcelExportSettings
    {
        /// <summary>
        /// Has no initializer, so it stays null until configured.
        /// </summary>
        [DataMember(Order = 0, Name = "Worksheet")]
        [JsonConfEditor(Label = "Worksheet", HelpText = "Worksheet to add data to.")]
        public string Worksheet { get; set; }

        [DataMember(Order = 1, Name = "CreateWorksheet")]
        [JsonConfEditor(Label = "Create worksheet if not present", HelpText = "Create worksheet if it doesn't exist in workbook.", DefaultValue = false, IsRequired = false)]
        public bool CreateWorksheet { get; set; } = false;

        /// <summary>
        /// Defaults to 0, and the integer editor does not accept values below 0.
        /// </summary>
        [DataMember(Order = 2, Name = "StartRow")]
        [JsonConfIntegerEditor(Label = "Start row", HelpText = "Start adding data from the specified row.", IsRequired = false, DefaultValue = 0, Min = 0)]
        public int StartRow { get; set; } = 0;

        [DataMember(Order = 3, Name = "StartColumn")]
        [JsonConfIntegerEditor(Label = "Start column", HelpText = "Start adding data  from the specified column.", IsRequired = false, DefaultValue = 0, Min = 0)]
        public int StartColumn { get; set; } = 0;

        [DataMember(Order = 4, Name = "IncludeHeader")]
        [JsonConfEditor(Label = "Include header", HelpText = "Include header row.", DefaultValue = true)]
        public bool IncludeHeader { get; set; } = true;

        /// <summary>
        /// Defaults to true; the help text describes text such as "12.5" being written as a number
        /// rather than a string.
        /// </summary>
        [DataMember(Order = 5, Name = "ConvertNumericData")]
        [JsonConfEditor(Label = "Convert numeric data", HelpText = "When set to true, string values will be converted to numeric or date values if they represent valid numeric or date formats.", DefaultValue = true)]
        public bool ConvertNumericData { get; set; } = true;
    }
}
