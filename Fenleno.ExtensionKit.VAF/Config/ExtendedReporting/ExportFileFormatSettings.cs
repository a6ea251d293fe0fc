/*
 * Chooses the output format of an export and builds the matching data converter. The editor
 * requires FileFormat and shows only the settings block whose ShowWhen expression matches the
 * chosen value, yet all four settings objects exist from construction. DataConverterFactory reads
 * FileFormat and optionally loads an existing document from a stream. It then passes that
 * document, with the selected settings, to the Word, Excel, CSV or HTML converter. Without a
 * stream, the private static helpers supply a blank starting document for Word, Excel and HTML.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Excel;
using FileFormat_Excel = Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Excel;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Html;
using FileFormat_Html = Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Html;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Word;
using FileFormat_Word = Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Word;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Csv;
using FileFormat_Csv = Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Csv;
using Fenleno.ExtensionKit.VAF.ExtendedReporting.DataConverters;
using DataConverters_Excel = Fenleno.ExtensionKit.VAF.ExtendedReporting.DataConverters.Excel;
using DataConverters_Html = Fenleno.ExtensionKit.VAF.ExtendedReporting.DataConverters.Html;
using DataConverters_Word = Fenleno.ExtensionKit.VAF.ExtendedReporting.DataConverters.Word;
using DataConverters_Csv = Fenleno.ExtensionKit.VAF.ExtendedReporting.DataConverters.Csv;
using System.IO;

namespace Fenleno.ExtensionKit.VAF.Config.ExtendedReporting
{
    [DataContract]
    [JsonConfEditor(NameMember = "FileFormat")]
    public class ExportFileFormatSettings
    {
        /// <summary>
        /// Nullable so that an unselected format can be told apart from the first enum value;
        /// DataConverterFactory rejects null.
        /// </summary>
        private ExportFileFormat? _fileFormat;

        #region Configuration properties

        [DataMember(Order = 1, Name = "FileFormat")]
        [JsonConfEditor(IsRequired = true, Label = "File format", HelpText = "Export data to the selected file format.")]
        public ExportFileFormat? FileFormat
        {
            get { return _fileFormat; }
            set { _fileFormat = value; }
        }

        /// <summary>
        /// The ShowWhen query looks among the sibling entries of the parent object for FileFormat
        /// equal to 'Word'; the other settings blocks use the same pattern with their own format
        /// name.
        /// </summary>
        [DataMember(Order = 2, Name = "WordFormatSettings")]
        [JsonConfEditor(Label = "Word settings", HelpText = "Settings for saving export to MS Word document.",
            Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'FileFormat' && .value == 'Word' } }")]
        public WordExportSettings WordFormatSettings { get; set; } = new WordExportSettings();

        [DataMember(Order = 2, Name = "ExcelFormatSettings")]
        [JsonConfEditor(Label = "Excel settings", HelpText = "Settings for saving export to MS Excel document.",
            Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'FileFormat' && .value == 'Excel' } }")]
        public ExcelExportSettings ExcelFormatSettings { get; set; } = new ExcelExportSettings();

        [DataMember(Order = 2, Name = "HtmlFormatSettings")]
        [JsonConfEditor(Label = "HTML settings", HelpText = "Settings for saving export to an html document.",
            Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'FileFormat' && .value == 'Html' } }")]
        public HtmlExportSettings HtmlFormatSettings { get; set; } = new HtmlExportSettings();

        [DataMember(Order = 3, Name = "CsvFormatSettings")]
        [JsonConfEditor(Label = "CSV settings", HelpText = "Settings for saving export to a CSV document.",
            Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'FileFormat' && .value == 'Csv' } }")]
        public CsvExportSettings CsvFormatSettings { get; set; } = new CsvExportSettings();

        #endregion

        #region Public methods

        /// <summary>
        /// Returns a new converter on each call. With a stream, the Word, Excel and HTML documents
        /// are loaded from it, while for CSV the stream, even null, is handed to the converter as
        /// it is. Example: FileFormat = Excel and source = null gives an ExcelDataConverter over a
        /// workbook with no worksheets.
        /// </summary>
        public DataConverter DataConverterFactory(Stream source = null)
        {
            // An unset format fails here with ArgumentNullException naming FileFormat, before any
            // document is created.
            if(!FileFormat.HasValue)
                throw new ArgumentNullException("FileFormat", "File format not set in export rule.");
            var fileFormat = FileFormat.GetValueOrDefault();
            switch(fileFormat)
            {
                case ExportFileFormat.Word:
                    return new DataConverters_Word.WordDataConverter(source == null ? CreateEmptyWordDocument()
                            : new Aspose.Words.Document(source), WordFormatSettings);
                case ExportFileFormat.Excel:
                    return new DataConverters_Excel.ExcelDataConverter(source == null ? CreateEmptyExcelDocument()
                            : new Aspose.Cells.Workbook(source), ExcelFormatSettings);
                case ExportFileFormat.Csv:
                    return new DataConverters_Csv.CsvDataConverter(CsvFormatSettings, source);
                case ExportFileFormat.Html:
                    // A stream-loaded HTML document gets "." as its base URI argument.
                    return new DataConverters_Html.HtmlDataConverter(source == null ? CreateEmptyHtmlDocument()
                            : new Aspose.Html.HTMLDocument(source, @"."), HtmlFormatSettings);
                // Reached for any value outside the four handled formats, for example an integer
                // cast to the enum.
                default:
                    throw new ArgumentOutOfRangeException("FileFormat", "Invalid file format set in export rule.");
            }
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Builds a new Aspose.Words document and removes every child of its first section's body,
        /// keeping the section itself; if there is no section or no body, the document is returned
        /// as constructed.
        /// </summary>
        private static Aspose.Words.Document CreateEmptyWordDocument()
        {
            var doc = new Aspose.Words.Document();
            //Remove all contents in an existing Body
            var section = doc.FirstSection;
            if(section == null) return doc;
            var body = section.Body;
            if(body == null) return doc;
            body.RemoveAllChildren();
            return doc;
        }

        /// <summary>
        /// Builds a new workbook and clears its worksheet collection, so the converter receives a
        /// workbook with zero sheets; a null collection returns the workbook as constructed.
        /// </summary>
        private static Aspose.Cells.Workbook CreateEmptyExcelDocument()
        {
            var doc = new Aspose.Cells.Workbook();
            //Remove all worksheets
            var workSheets = doc.Worksheets;
            if(workSheets == null) return doc;
            workSheets.Clear();
            return doc;
        }

        /// <summary>
        /// Unlike the Word and Excel helpers, this one has no clearing step.
        /// </summary>
        private static Aspose.Html.HTMLDocument CreateEmptyHtmlDocument()
        {
            return new Aspose.Html.HTMLDocument();
        }

        #endregion
    }
}
