/*
 * Extended table settings for Word export. They carry their own ExportDataExt describing the data
 * to export, plus options for the header, row numbering and left indent. ExportTableData starts as
 * a new instance on construction and IncludeHeader starts true. EnumerateRows starts false and
 * LeftIndent starts at 0.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word
{
    [DataContract]
    public class WordTableFormatExt : WordPartFormat
    {
        [DataMember(Order = 0, Name = "ExportTableData")]
        [JsonConfEditor(Label = "Export table data", HelpText = "Data that will be exported.")]
        public ExportDataExt ExportTableData { get; set; } = new ExportDataExt();

        [DataMember(Order = 1, Name = "IncludeHeader")]
        [JsonConfEditor(Label = "Include header", HelpText = "Include table header.", IsRequired = false, DefaultValue = true)]
        public bool IncludeHeader { get; set; } = true;

        [DataMember(Order = 2, Name = "EnumerateRows")]
        [JsonConfEditor(Label = "Enumerate rows", HelpText = "Enumerate rows in table.", IsRequired = false, DefaultValue = false)]
        public bool EnumerateRows { get; set; }

        [DataMember(Order = 3, Name = "LeftIndent")]
        [JsonConfEditor(Label = "Left indent", HelpText = "Set left indent of the table.", IsRequired = false, DefaultValue = 0)]
        public double LeftIndent { get; set; }
    }
}
