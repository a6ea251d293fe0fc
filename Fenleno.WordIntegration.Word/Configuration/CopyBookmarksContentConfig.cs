/*
 * Bundles the inputs for the bookmark copy writer: the template and target document streams, the
 * list of bookmarks handled in list order, and the error behaviour that decides whether a failed
 * bookmark ends the run with no output or is logged and skipped.
 */
using System.Collections.Generic;
using System.IO;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.WordIntegration.Word.Configuration
{
    public class CopyBookmarksContentConfig
    {
        public CopyBookmarksContentConfig(Stream templateFile, Stream targetFile, List<CopyBookmarkContentConfig> bookmarks, ErrorHandlingBehaviour errorHandlingBehaviour)
        {
            TemplateFile = templateFile;
            TargetFile = targetFile;
            Bookmarks = bookmarks;
            ErrorHandlingBehaviour = errorHandlingBehaviour;
        }

        public Stream TemplateFile { get; set; }
        public Stream TargetFile { get; set; }
        public List<CopyBookmarkContentConfig> Bookmarks { get; set; }
        public ErrorHandlingBehaviour ErrorHandlingBehaviour { get; set; }
    }
}
