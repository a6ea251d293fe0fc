/*
 * Loads a template and a target Word document from the config's streams, then applies three
 * updates to the target in a fixed order: headers and footers, then styles, then the content of
 * bookmarks matched between the two documents. Each step has its own catch. Under Stop the step's
 * exception is rethrown, reaches the outer catch and yields an empty sequence; under any other
 * behaviour it is logged and the next step still runs. On success the target is saved as DOCX into
 * one new MemoryStream, rewound to position zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Words;
using NLog;
using Fenleno.WordIntegration.Core;
using Fenleno.ExtensionKit.Modules.WordWriter.Enums;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.WordIntegration.Core.WordWriter;
using Fenleno.WordIntegration.Word.Configuration;

namespace Fenleno.WordIntegration.Word
{
    public class ApplyFullTemplate2WordWriter : IWordWriter<ApplyFullTemplateConfig, Stream>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public IEnumerable<Stream> WriteData(ApplyFullTemplateConfig config)
        {
            try
            {
                // Both documents are loaded before any step, so a stream that cannot be read as a
                // document ends the run through the outer catch, whatever the error behaviour.
                var templateDoc = new Document(config.TemplateFile);
                var targetDoc = new Document(config.TargetFile);

                // Header/footer
                try
                {
                    // Headers and footers are both replaced here; unlike the dedicated
                    // header/footer writer, the type does not come from the config.
                    targetDoc.ReplaceHeaderFooter(templateDoc, ReplaceHeaderFooterType.Both);
                }
                catch (Exception exception)
                {
                    if (config.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                    {
                        Logger.Error(exception, "Error replacing Header and Footer on target document. Stopping rule execution because error handling behaviour set to Stop.");
                        throw;
                    }
                    else
                        Logger.Error(exception, "Error replacing Header and Footer on target document. Continuing rule execution because error handling behaviour set to Continue.");
                }

                // Style
                try
                {
                    targetDoc.CopyStylesFromTemplate(templateDoc);
                }
                catch (Exception exception)
                {
                    if (config.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                    {
                        Logger.Error(exception, "Error updating styles on target document. Stopping rule execution because error handling behaviour set to Stop.");
                        throw;
                    }
                    else
                        Logger.Error(exception, "Error updating styles on target document. Continuing rule execution because error handling behaviour set to Continue.");
                }

                // Bookmark
                try
                {
                    // The error behaviour is passed through to the call as well; this catch
                    // handles only exceptions the call lets escape.
                    targetDoc.ReplaceMatchingBookmarksContent(templateDoc, config.ErrorHandlingBehaviour);
                }
                catch (Exception exception)
                {
                    if (config.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                    {
                        Logger.Error(exception, "Error replacing content for bookmarks. Stopping rule execution because error handling behaviour set to Stop.");
                        throw;
                    }
                    else
                        Logger.Warn(exception, "Error replacing content for bookmarks. Continuing rule execution because error handling behaviour set to Continue.");
                }

                var stream = new MemoryStream();
                targetDoc.Save(stream, SaveFormat.Docx);
                // The stream is rewound so the caller reads the saved document from its start; it
                // is returned open and not disposed here.
                stream.Seek(0, SeekOrigin.Begin);

                return new[] { stream };
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Error applying full template updates on target document.");
                // Callers learn of a failure from an empty sequence, not from an exception.
                return Enumerable.Empty<Stream>();
            }
        }
    }
}
