/*
 * Text-paragraph options for Word export: whether the title column serves as each segment's title,
 * which defaults to true, and a Word paragraph style name, which stays null until configured.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word
{
    [DataContract]
    public class WordTextParagraphFormat : WordPartFormat
    {
        [DataMember(Order = 11, Name = "UseTitle")]
        [JsonConfEditor(Label = "Use title", HelpText = "Use title column as segment title.", IsRequired = false, DefaultValue = true)]
        public bool UseTitle { get; set; } = true;

        [DataMember(Order = 12, Name = "ParagraphStyle")]
        [JsonConfEditor(Label = "Paragraph style", HelpText = "Word paragraph style.", IsRequired = false)]
        public string ParagraphStyle { get; set; }
    }
}
