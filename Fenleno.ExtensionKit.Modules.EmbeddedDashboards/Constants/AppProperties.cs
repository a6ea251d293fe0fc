/*
 * String constants for the embedded dashboards module: an app package file name and a display
 * name.
 */
namespace Fenleno.ExtensionKit.Modules.EmbeddedDashboards.Constants
{
    public static class AppProperties
    {
        public const string EmbeddedDashboardsPath = "EmbeddedDashboards.mfappx";
        public const string EmbeddedDashboardsAppName = "EK UI - Embedded Dashboards";
    }
}
