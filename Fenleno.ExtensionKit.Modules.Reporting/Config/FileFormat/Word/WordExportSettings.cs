/*
 * Configures how report data is inserted into a Word document and carries out two dispatch steps.
 * CreateParagraph builds a node that matches Format, and AddToDocument places a node such as that
 * one according to Location. Both methods and the FormatSettings property switch on enum values.
 * They throw ArgumentOutOfRangeException for any value outside the cases they handle. Format also
 * decides which of the two nested settings objects FormatSettings exposes.
 */
using Aspose.Words;
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Word;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word
{
    [DataContract]
    public class WordExportSettings
    {
        /// <summary>
        /// Has no initializer; the editor default is DocumentStart, but an unset value in code is
        /// the enum's zero value.
        /// </summary>
        [DataMember(Order = 0, Name = "Location")]
        [JsonConfEditor(Label = "Location", HelpText = "Report location.", IsRequired = false, DefaultValue = Location.DocumentStart)]
        public Location Location { get; set; }

        /// <summary>
        /// Read only when Location is Placeholder, where it is passed to ReplacePlaceholder.
        /// </summary>
        [DataMember(Order = 1, Name = "Placeholder")]
        [JsonConfEditor(Label = "Placeholder", HelpText = "Placeholder in document where data will be inserted.", IsRequired = false, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Location' && .value == 'Placeholder' } }")]
        public string Placeholder { get; set; }

        [DataMember(Order = 2, Name = "Format")]
        [JsonConfEditor(Label = "Format", HelpText = "Data format.", IsRequired = false, DefaultValue = Format.Table)]
        public Format Format { get; set; }

        [DataMember(Order = 104, Name = "TableFormatSettings")]
        [JsonConfEditor(Label = "Table format settings", HelpText = "Settings for adding data in table paragraph format.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Format' && .value == 'Table' } }")]
        public WordTableFormat TableFormatSettings { get; set; }

        [DataMember(Order = 104, Name = "TextFormatSettings")]
        [JsonConfEditor(Label = "Text format settings", HelpText = "Settings for adding data in text paragraph format.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Format' && .value == 'Text' } }")]
        public WordTextParagraphFormat TextFormatSettings { get; set; }

        /// <summary>
        /// Not serialized. It returns the nested settings that match Format, so with Format set to
        /// Table it returns TableFormatSettings even if TextFormatSettings is also set. The result
        /// is null when the matching settings were never configured.
        /// </summary>
        [IgnoreDataMember]
        public WordPartFormat FormatSettings
        {
            get
            {
                switch (Format)
                {
                    case Format.Table:
                        return TableFormatSettings;
                    case Format.Text:
                        return TextFormatSettings;
                    default:

                        throw new ArgumentOutOfRangeException("Format", "Invalid data format set in configuration.");
                }
            }
        }


        /// <summary>
        /// Create document paragraph, table, etc with data from DataTable
        /// </summary>
        /// <param name="data">Data that will be inserted into document</param>
        /// <returns>Part of document created with data</returns>
        public IDataNode CreateParagraph(Document document, Common.DataExport.DataTableForExport data)
        {
            // Both node types receive the document, the data and this whole settings object.
            switch (Format)
            {
                case Format.Table:
                    return new WordDataTable(document, data, this);
                case Format.Text:
                    return new WordDataParagraph(document, data, this);
                default:

                    throw new ArgumentOutOfRangeException("Format", "Invalid data format set in configuration.");
            }
        }

        /// <summary>
        /// A null node is accepted and does nothing for either known location, but an unknown
        /// Location still throws even when the node is null.
        /// </summary>
        public void AddToDocument(IDataNode para)
        {
            switch (Location)
            {
                case Location.DocumentStart:
                    if (para != null)
                    {
                        // The false argument is passed the same way in both placements; IDataNode
                        // defines what it means.
                        para.AddToBeginning(false);
                        break;
                    }
                    
                    break;
                case Location.Placeholder:
                    if (para != null)
                    {
                        para.ReplacePlaceholder(Placeholder, false);
                        break;
                    }
                    break;
                default:

                    throw new ArgumentOutOfRangeException("Location", "Invalid location set in configuration.");
            }
        }
    }
}
