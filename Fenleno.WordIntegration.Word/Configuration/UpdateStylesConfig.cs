/*
 * Holds the template and target document streams and the style category; the style writer's switch
 * on this value decides which styles of the target change.
 */
using System.IO;
using Fenleno.ExtensionKit.Modules.WordWriter.Enums;

namespace Fenleno.WordIntegration.Word.Configuration
{
    public class UpdateStylesConfig
    {
        public UpdateStylesConfig(Stream templateFile, Stream targetFile, UpdateStyleType styleType)
        {
            TemplateFile = templateFile;
            TargetFile = targetFile;
            StyleType = styleType;
        }

        public Stream TemplateFile { get; set; }
        public Stream TargetFile { get; set; }
        public UpdateStyleType StyleType { get; set; }
    }
}
