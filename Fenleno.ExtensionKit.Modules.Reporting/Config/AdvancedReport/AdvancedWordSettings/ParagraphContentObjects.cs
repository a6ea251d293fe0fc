/*
 * Describes one item of content placed under a generated paragraph: its content type plus table
 * and text paragraph format settings. The editor shows only the settings block that matches
 * ParagraphContentType, Table or Paragraph. Both blocks are separate data members, so both are
 * serialized whichever one is shown.
 */
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.AdvancedReport.AdvancedWordSettings
{
    [DataContract]
    public class ParagraphContentObjects
    {
        [DataMember(Order = 0, Name = "ParagraphContentType")]
        [JsonConfEditor(Label = "Data format type", IsRequired = false)]
        public ParagraphContentType ParagraphContentType { get; set; }

        /// <summary>
        /// Hidden by default and shown only while the sibling ParagraphContentType equals Table;
        /// the block below does the same for Paragraph.
        /// </summary>
        [DataMember(Order = 1, Name = "TableFormatSettings")]
        [JsonConfEditor(Label = "Table format settings", HelpText = "Settings for adding data in table paragraph format.", Hidden = true,
          ShowWhen = ".parent{ ._children{ .key == 'ParagraphContentType' && .value == 'Table' } }")]
        public WordTableFormatExt TableFormatSettings { get; set; }

        [DataMember(Order = 1, Name = "ParagraphFormatSettings")]
        [JsonConfEditor(Label = "Paragraphs format settings", HelpText = "Settings for adding data in text paragraph format.", Hidden = true,
          ShowWhen = ".parent{ ._children{ .key == 'ParagraphContentType' && .value == 'Paragraph' } }")]
        public ParagraphFormatSettings ParagraphFormatSettings { get; set; }
    }
}
