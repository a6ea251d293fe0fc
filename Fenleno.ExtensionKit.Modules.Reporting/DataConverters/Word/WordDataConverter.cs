/*
 * Exports a data table to Word: the settings build a node from the table and place it in the held
 * document, and the whole document is then saved as DOCX into a memory stream.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Fields;
using MFiles.VAF.Common;
using System;
using System.Collections.Generic;
using System.IO;
using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Word
{
    public class WordDataConverter : DataConverter
    {
        private Document _document;
        private WordExportSettings _settings;

        public Document Document { get => _document; set => _document = value; }
        public WordExportSettings Settings { get => _settings; set => _settings = value; }

        public override string FileExtension => ("docx");

        public WordDataConverter(Document document, WordExportSettings settings)
        {
            Settings = settings;
            Document = document;
        }

        protected override Stream ConvertData(ObjVerEx source, ObjVerEx vaultSearch, HashSet<ObjVerEx> parentObjects, int searchTimeout)
        {
            // This converter does not convert vault objects; only the table overload produces
            // output.
            throw new NotSupportedException("ConvertData method is not supported.");
        }

        protected override Stream ConvertData(DataTableForExport data)
        {
            // Missing settings are replaced with defaults and kept on the converter for later
            // calls.
            if (Settings == null)
                Settings = new WordExportSettings();

            IDataNode node = Settings.CreateParagraph(Document, data);
            Settings.AddToDocument(node);

            MemoryStream stream = new MemoryStream();
            // With no document nothing is written, and an empty stream is returned.
            Document?.Save(stream, SaveFormat.Docx);

            // The stream is rewound so the caller reads from the start.
            stream.Position = 0;
            return stream;
        }
    }
}
