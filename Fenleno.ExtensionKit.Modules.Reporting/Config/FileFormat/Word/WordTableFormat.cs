/*
 * Table options for Word export: whether to write a header row and whether to number the rows.
 * IncludeHeader defaults to true, while EnumerateRows has no initializer and starts false.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word
{
    [DataContract]
    public class WordTableFormat : WordPartFormat
    {
        [DataMember(Order = 11, Name = "IncludeHeader")]
        [JsonConfEditor(Label = "Include header", HelpText = "Include table header.", IsRequired = false, DefaultValue = true)]
        public bool IncludeHeader { get; set; } = true;

        [DataMember(Order = 12, Name = "EnumerateRows")]
        [JsonConfEditor(Label = "Enumerate rows", HelpText = "Enumerate rows in table.", IsRequired = false, DefaultValue = false)]
        public bool EnumerateRows { get; set; }
    }
}
