/*
 * Holds the inputs for the full-template writer: the template and target document streams it
 * loads, and the error behaviour that decides whether a failed step ends the run or is logged and
 * skipped.
 */
using System.IO;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.WordIntegration.Word.Configuration
{
    public class ApplyFullTemplateConfig
    {
        public ApplyFullTemplateConfig(Stream templateFile, Stream targetFile, ErrorHandlingBehaviour errorHandlingBehaviour)
        {
            TemplateFile = templateFile;
            TargetFile = targetFile;
            ErrorHandlingBehaviour = errorHandlingBehaviour;
        }

        public Stream TemplateFile { get; set; }
        public Stream TargetFile { get; set; }
        public ErrorHandlingBehaviour ErrorHandlingBehaviour { get; set; }
    }
}
