/*
 * Describes one configured Word paragraph: its text, plus a style given either by name from the
 * document or as one of Aspose.Words' built-in StyleIdentifier values. SetCustomStyle only
 * switches which of the two style fields the editor shows; both stay serialized.
 */
using Aspose.Words;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word
{
    [DataContract]
    public class ParagraphFormatSettings : WordPartFormat
    {
        [DataMember(Order = 0, Name = "ParagraphText")]
        [JsonConfEditor(TypeEditor = "placeholderText", Label = "Paragraph text", HelpText = "Word text line.", IsRequired = false)]
        public string ParagraphText { get; set; }

        [DataMember(Order = 1, Name = "SetCustomStyle")]
        [JsonConfEditor(Label = "Custom style", HelpText = "Set to true when you want to set custom Style from Word document.", IsRequired = false, DefaultValue = false)]
        public bool SetCustomStyle { get; set; }

        /// <summary>
        /// Shown in the editor only when SetCustomStyle is true.
        /// </summary>
        [DataMember(Order = 2, Name = "CustomParagraphStyle")]
        [JsonConfEditor(Label = "Custom paragraph style", HelpText = "Custom Word paragraph style name.", IsRequired = false, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'SetCustomStyle' && .value == true } }")]
        public string CustomParagraphStyle { get; set; }

        /// <summary>
        /// Hidden when SetCustomStyle is true; with no initializer it holds StyleIdentifier's zero
        /// value until set.
        /// </summary>
        [DataMember(Order = 3, Name = "BuiltInStyle")]
        [JsonConfEditor(Label = "Paragraph style", HelpText = "Choose one of built-in Word paragraph styles.", IsRequired = false, Hidden = false, HideWhen = ".parent{ ._children{ .key == 'SetCustomStyle' && .value == true } }")]
        public StyleIdentifier BuiltInStyle { get; set; }
    }
}
