/*
 * Holds the chosen export file format and one settings object per format, and builds the
 * DataConverter that writes a report in that format. DataConverterFactory reads FileFormat, picks
 * the matching settings object and wraps either the given source stream or a newly built blank
 * document. The settings for the other formats are kept but not used. In the configuration editor,
 * each settings block is hidden unless the FileFormat sibling holds its format name.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Aspose.Cells;
using Aspose.Html;
using Aspose.Words;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Attributes;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Csv;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Excel;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Html;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word;
using Fenleno.ExtensionKit.Modules.Reporting.DataConverters;
using Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Csv;
using Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Excel;
using Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Html;
using Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Word;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config
{
	[DataContract]
	[JsonConfEditor(NameMember = nameof(FileFormat))]
	public class ExportFileFormatSettings
	{
		/// <summary>
		/// Nullable, so an unset format stays distinct from any enum value; DataConverterFactory
		/// throws ArgumentNullException while this is null.
		/// </summary>
		private ExportFileFormat? _fileFormat;

		[DataMember(Order = 1, Name = "FileFormat")]
		[JsonConfEditor(IsRequired = true, Label = "File format",
			HelpText = "Export data to the selected file format.")]
		public ExportFileFormat? FileFormat
		{
			get => _fileFormat;
			set => _fileFormat = value;
		}

		/// <summary>
		/// Shown in the editor only when the sibling FileFormat key equals 'Word'; the three blocks
		/// below follow the same pattern for Excel, Html and Csv.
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

		/// <summary>
		/// Creates a data converter based on the selected export format.
		/// Can be used to create an existing document converter, provided source file stream,
		/// or a blank document converter, if source stream is not provided.
		/// </summary>
		/// <param name="source">Source document stream.</param>
		/// <returns>Data converter for selected format.</returns>
		/// <exception cref="ArgumentNullException">Thrown when export format is not set in configuration.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when invalid export file format is configured.</exception>
		public DataConverter DataConverterFactory(Stream source = null)
		{
			var format = FileFormat;

			if (!format.HasValue)
			{
				throw new ArgumentNullException(nameof(FileFormat), "File format not set in export rule.");
			}


			// GetValueOrDefault cannot fall back to the default here, because the null case has
			// already thrown.
			switch (format.GetValueOrDefault())
			{
				case ExportFileFormat.Word:
					// A null source gives a blank document from CreateEmptyWordDocument; otherwise
					// Aspose.Words loads the document from the stream's current position.
					return new WordDataConverter(source == null ? CreateEmptyWordDocument() : new Document(source),
						WordFormatSettings);

				case ExportFileFormat.Excel:

					return new ExcelDataConverter(source == null ? CreateEmptyExcelDocument() : new Workbook(source),
						ExcelFormatSettings);

				case ExportFileFormat.Csv:

					// CSV builds no document object here: the settings and the stream, which may
					// be null, are handed straight to the converter.
					return new CsvDataConverter(CsvFormatSettings, source);

				case ExportFileFormat.Html:

					// The "." argument is the base URI that Aspose.Html uses to resolve relative
					// references inside the loaded page.
					return new HtmlDataConverter(
						source == null
							? CreateEmptyHtmlDocument()
							: new HTMLDocument(source, "."),
						HtmlFormatSettings);

				default:

					// Reached only for an enum value with no case above, such as an integer cast
					// to ExportFileFormat.
					throw new ArgumentOutOfRangeException(nameof(FileFormat), "Invalid file format set in export rule.");
			}
		}

		/// <summary>
		/// A new Aspose.Words Document starts with one section whose body holds an empty paragraph;
		/// clearing the body leaves the converter a document with no content nodes.
		/// </summary>
		private static Document CreateEmptyWordDocument()
		{
			var wordDocument = new Document();
			var section = wordDocument.FirstSection;

			var body = section?.Body;
			body?.RemoveAllChildren();

			return wordDocument;
		}

		/// <summary>
		/// A new Aspose.Cells Workbook contains one default worksheet; clearing it leaves zero
		/// sheets, so the converter adds every sheet itself.
		/// </summary>
		private static Workbook CreateEmptyExcelDocument()
		{
			var excelDocument = new Workbook();
			var worksheets = excelDocument.Worksheets;

			worksheets?.Clear();

			return excelDocument;
		}

		/// <summary>
		/// Unlike the Word and Excel helpers, nothing is removed here; the default HTMLDocument is
		/// used as it is.
		/// </summary>
		private static HTMLDocument CreateEmptyHtmlDocument()
		{
			return new HTMLDocument();
		}
	}
}
