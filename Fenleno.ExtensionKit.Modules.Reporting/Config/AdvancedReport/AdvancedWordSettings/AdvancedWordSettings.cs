/*
 * Word part of the advanced export settings: the data format type and the paragraph content
 * settings. The editor hides the paragraph content settings whenever WordFormatType is anything
 * but Paragraph.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.AdvancedReport.AdvancedWordSettings
{
    [DataContract]
    public class AdvancedWordSettings
    {
        [DataMember(Order = 0, Name = "WordFormatType")]
        [JsonConfEditor(Label = "Data format type", IsRequired = false, DefaultValue = FormatExt.Paragraph)]
        public FormatExt WordFormatType { get; set; }

        /// <summary>
        /// FormatExt defines only Paragraph, so for any defined WordFormatType this block stays
        /// visible.
        /// </summary>
        [DataMember(Order = 1, Name = "ParagraphContentSettings")]
        [JsonConfEditor(Label = "Paragraph content settings", IsRequired = false, Hidden = false,
          HideWhen = ".parent{ ._children{ .key == 'WordFormatType' && .value != 'Paragraph' } }")]
        public ParagraphContentSettings ParagraphContentSettings { get; set; }
    }
}
