/*
 * Holds the advanced export settings that the configuration editor shows and turns them into a
 * data converter. DataConverterFactory picks the converter by AdvancedFileFormat. For Word it
 * loads the given stream as an Aspose document, or builds a blank one when no stream is passed. It
 * then passes that document and WordSettings to an AdvancedWordDataConverter.
 */
using System;
using AsposeWords = Aspose.Words;
using System.IO;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.Reporting.Config.AdvancedReport.AdvancedWordSettings;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat;
using Fenleno.ExtensionKit.Modules.Reporting.DataConverters;
using Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Word;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.AdvancedReport
{
    [DataContract]
    public class AdvancedExportSettings
    {
        /// <summary>
        /// ExportFileFormatExt defines Word alone, so the default and every defined value lead to
        /// the Word branch of DataConverterFactory.
        /// </summary>
        [DataMember(Order = 0, Name = "AdvancedFileFormat")]
        [JsonConfEditor(Label = "Export file format", IsRequired = false, DefaultValue = ExportFileFormatExt.Word, HelpText = "Export data to the selected file format.")]
        public ExportFileFormatExt AdvancedFileFormat { get; set; }

        [DataMember(Order = 1, Name = "WordSettings")]
        [JsonConfEditor(Label = "Word settings", IsRequired = false)]
        public AdvancedWordSettings.AdvancedWordSettings WordSettings { get; set; }

        /// <summary>
        /// The source stream is only read by the Aspose Document constructor here and is not closed
        /// by this method.
        /// </summary>
        public DataConverter DataConverterFactory(Stream source = null)
        {
            switch(this.AdvancedFileFormat)
            {
                case ExportFileFormatExt.Word:
                    AsposeWords.Document document = source == null ? CreateEmptyWordDocument() : new AsposeWords.Document(source);      // create empty word document if no template is provided
                    return new AdvancedWordDataConverter(document, this.WordSettings);
                default:
                    // Reached only by a value outside ExportFileFormatExt, since Word is its only
                    // member.
                    throw new ArgumentOutOfRangeException(nameof(AdvancedFileFormat), "Invalid file format set in export rule.");
            }
        }

        /// <summary>
        /// Keeps the first section but empties its body, so content added later is not preceded by
        /// whatever a new document starts with; the null checks cover a document with no section or
        /// body.
        /// </summary>
        private static AsposeWords.Document CreateEmptyWordDocument()
        {
            AsposeWords.Document document = new AsposeWords.Document();

            AsposeWords.Section section = document.FirstSection;
            if (section != null)
            {
                AsposeWords.Body body = section.Body;

                if (body != null)
                {
                    body.RemoveAllChildren();
                }
            }
            return document;
        }
    }
}
