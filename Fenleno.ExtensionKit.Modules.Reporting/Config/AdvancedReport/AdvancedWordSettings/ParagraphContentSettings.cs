/*
 * Configures how a dynamic paragraph is put into a Word document. It sets the location (document
 * start or a named placeholder), the searches for the objects that define the paragraphs, the
 * title, the style and the content objects under it. CreateParagraph wraps a document and a list
 * of nodes as a WordDataParagraph, and AddToDocument then places such a node according to
 * Location. Editor rules show Placeholder only for the Placeholder location, and switch between a
 * custom style name and a built-in style.
 */
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word;
using Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Word;
using Aspose.Words;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.AdvancedReport.AdvancedWordSettings
{
    [DataContract]
    public class ParagraphContentSettings
    {
        [DataMember(Order = 0, Name = "Location")]
        [JsonConfEditor(IsRequired = false, DefaultValue = Location.DocumentStart, Label = "Location", HelpText = "Report location.")]
        public Location Location { get; set; }

        [DataMember(Order = 1, Name = "Placeholder")]
        [JsonConfEditor(IsRequired = false, Label = "Placeholder", HelpText = "Placeholder in document where data will be inserted.", Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Location' && .value == 'Placeholder' } }")]
        public string Placeholder { get; set; }

        /// <summary>
        /// The initializer gives a newly constructed object an empty list instead of null.
        /// </summary>
        [DataMember(Order = 2, Name = "ParagraphObjectsSearch")]
        [JsonConfEditor(Label = "Paragraph objects search", HelpText = "Search conditions for finding objects to define dynamic paragraphs.", ChildName = "Search")]
        public IEnumerable<Search> ParagraphObjectsSearch { get; set; } = new List<Search>();

        [DataMember(Order = 3, Name = "ParagraphTitle")]
        [JsonConfEditor(IsRequired = false, TypeEditor = ConfEditorTypes.PlaceholderText, Label = "Paragraph title", HelpText = "Title of the generated paragraph.")]
        public string ParagraphTitle { get; set; }

        /// <summary>
        /// When true the editor shows CustomParagraphStyle and hides BuiltInStyle; when false it is
        /// the other way round.
        /// </summary>
        [DataMember(Order = 4, Name = "SetCustomStyle")]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Custom style", HelpText = "Set to true when you want to set custom Style from Word document.")]
        public bool SetCustomStyle { get; set; } = false;

        [DataMember(Order = 5, Name = "CustomParagraphStyle")]
        [JsonConfEditor(IsRequired = false, Label = "Custom paragraph style", HelpText = "Custom Word paragraph style name.", Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'SetCustomStyle' && .value == true } }")]
        public string CustomParagraphStyle { get; set; }

        [DataMember(Order = 6, Name = "BuiltInStyle")]
        [JsonConfEditor(IsRequired = false, Label = "Paragraph style", HelpText = "Choose one of built-in Word paragraph styles.", Hidden = false,
            HideWhen = ".parent{ ._children{ .key == 'SetCustomStyle' && .value == true } }")]
        public StyleIdentifier BuiltInStyle { get; set; }

        /// <summary>
        /// Like ParagraphObjectsSearch, starts as an empty list on construction.
        /// </summary>
        [DataMember(Order = 10, Name = "ParagraphContentObjects")]
        [JsonConfEditor(Label = "Paragraph content objects", HelpText = "Set desired content under the specified paragraph.", ChildName = "ParagraphContentObject")]
        public IEnumerable<ParagraphContentObjects> ParagraphContentObjects { get; set; } = new List<ParagraphContentObjects>();

        /// <summary>
        /// Uses none of this object's settings; it only builds the node that AddToDocument places
        /// afterwards.
        /// </summary>
        public IDataNode CreateParagraph(Document document, List<Node> nodes)
        {
            return new WordDataParagraph(document, nodes);
        }

        /// <summary>
        /// The advanced flag is passed through unchanged. A null para makes both location branches
        /// do nothing, but an unknown Location still throws. For Location.Placeholder the
        /// configured Placeholder string is handed to the node as is, with no null check here.
        /// </summary>
        public void AddToDocument(IDataNode para, bool advanced)
        {
            switch (this.Location)
            {
                case Location.DocumentStart:
                    para?.AddToBeginning(advanced);
                    break;
                case Location.Placeholder:
                    para?.ReplacePlaceholder(this.Placeholder, advanced);
                    break;
                default:
                    // Location defines only DocumentStart and Placeholder, so only a value outside
                    // the enum gets here.
                    throw new System.ArgumentOutOfRangeException(nameof(Location), "Invalid location set in configuration.");
            }
        }
    }
}
