/*
 * Holds the inputs for the header and footer writer: the template whose headers or footers are
 * taken, the target that receives them, and which of them the writer replaces.
 */
using System.IO;
using Fenleno.ExtensionKit.Modules.WordWriter.Enums;

namespace Fenleno.WordIntegration.Word.Configuration
{
    public class ReplaceHeaderFooterConfig
    {
        public ReplaceHeaderFooterConfig(Stream templateFile, Stream targetFile, ReplaceHeaderFooterType replaceHeaderFooterType)
        {
            TemplateFile = templateFile;
            TargetFile = targetFile;
            ReplaceHeaderFooterType = replaceHeaderFooterType;
        }

        public Stream TemplateFile { get; set; }
        public Stream TargetFile { get; set; }
        public ReplaceHeaderFooterType ReplaceHeaderFooterType { get; set; }
    }
}
