/*
 * Holds the floating-dashboard result: a show flag, plus the dashboard's URL, name and type as
 * plain strings.
 */
using Fenleno.ExtensionKit.Common.Bindings;
using Fenleno.ExtensionKit.Libs.Logging;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.EmbeddedDashboards.Bindings
{
    public class GetFloatingDashboardOutputBinding : OutputBinding
    {
        public bool ShowDashboard { get; set; }

        public string Url { get; set; }

        public string DashboardName { get; set; }

        /// <summary>
        /// Typed as a string, not as the DashboardType enum.
        /// </summary>
        public string DashboardType { get; set; }
    }
}
