using System.IO;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Word;

using Document = Aspose.Words.Document;
using DocumentBuilder = Aspose.Words.DocumentBuilder;
using SaveFormat = Aspose.Words.SaveFormat;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataConverters.Word
{
    /// <summary>
    /// Converts data to a word document
    /// </summary>
    public class WordDataConverter : DataConverter
    {
        private Document _document;
        private WordExportSettings _settings;

        /// <summary>
        /// Gets or sets the document to be converted
        /// </summary>
        public Document Document { get => _document; set => _document = value; }

        /// <summary>
        /// Gets or sets settings for the word export
        /// </summary>
        public WordExportSettings Settings { get => _settings; set => _settings = value; }

        /// <summary>
        /// Gets the files extension
        /// </summary>
        public override string FileExtension => "docx";

        /// <summary>
        /// Creates a new word convert
        /// </summary>
        /// <param name="document"></param>
        /// <param name="settings"></param>
        public WordDataConverter(Document document, WordExportSettings settings)
        {
            this.Settings = settings;
            this.Document = document;
        }

        /// <summary>
        /// Converts the data to a memory stream
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override Stream ConvertData(DataTableForExport data)
        {
            // A missing setting object is replaced with defaults so that CreateParagraph and
            // AddToDocument always have an instance to work on.
            if (this.Settings == null)
                this.Settings = new WordExportSettings();

            // The paragraph is built against this Document and placed into it by the settings, so
            // both calls must use the same document instance.
            var paragraph = Settings.CreateParagraph(this.Document, data);
            this.Settings.AddToDocument(paragraph);
            var output = new MemoryStream();
            // With no document nothing is written, and an empty stream is returned.
            this.Document?.Save(output, SaveFormat.Docx);
            // The stream is rewound so the caller reads the saved file from the start.
            output.Position = 0;
            return output;
        }
    }
}
