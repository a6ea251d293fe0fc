/*
 * Declares a placeholder environment type that adds nothing to the common base environment.
 */
using MFiles.VAF.Placeholders;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Placeholders
{
    public class AutoPropertiesPlaceholderEnvironment : CommonPlaceholderEnvironment
    {
    }
}
