/*
 * Declares an input binding that adds nothing to ObjectVersionBinding; every member comes from the
 * base.
 */
using Fenleno.ExtensionKit.Common.Bindings;
using Fenleno.ExtensionKit.Libs.Logging;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.EmbeddedDashboards.Bindings
{
    public class GetFloatingDashboardInputBinding : ObjectVersionBinding
    {
    }
}
