/*
 * The two dashboard kinds a rule can choose: one fixed Persistent URL, or condition-based Floating
 * dashboards.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Libs.Logging;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.EmbeddedDashboards.Enums
{
    public enum DashboardType
    {
        Persistent,
        Floating
    }
}
