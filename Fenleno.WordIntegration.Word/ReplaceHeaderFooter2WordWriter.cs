/*
 * Replaces the target document's headers, footers or both with the template's, as the config
 * chooses, and returns the target saved as DOCX in one MemoryStream rewound to its start. There is
 * no per-step error behaviour: any failure, from loading either stream to saving, is logged with
 * the chosen type and yields an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Words;
using NLog;
using Fenleno.WordIntegration.Core;
using Fenleno.WordIntegration.Core.WordWriter;
using Fenleno.WordIntegration.Word.Configuration;

namespace Fenleno.WordIntegration.Word
{
    public class ReplaceHeaderFooter2WordWriter : IWordWriter<ReplaceHeaderFooterConfig, Stream>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public IEnumerable<Stream> WriteData(ReplaceHeaderFooterConfig config)
        {
            try
            {
                var templateDoc = new Document(config.TemplateFile);
                var targetDoc = new Document(config.TargetFile);

                targetDoc.ReplaceHeaderFooter(templateDoc, config.ReplaceHeaderFooterType);

                var stream = new MemoryStream();
                targetDoc.Save(stream, SaveFormat.Docx);
                stream.Seek(0, SeekOrigin.Begin);

                return new[] { stream };
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Error replacing [{HeaderFooterType}] on target document.", config.ReplaceHeaderFooterType);

                return Enumerable.Empty<Stream>();
            }
        }
    }
}
