/*
 * Selects which URL field ExpandUrl reads: the plain string or the rich placeholder text.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Libs.Logging;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.EmbeddedDashboards.Enums
{
    public enum UrlTextEditorType
    {
        Plain,
        Rich
    }
}
