/*
 * Builds the status dashboard from a license heading and panel followed by a modules heading and
 * the given modules list. Only modules that are non-null and loaded are named on the license
 * panel.
 */
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.Configuration.Domain.Dashboards;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Dashboard.Licensing;

namespace Fenleno.ExtensionKit.VAF.Dashboard
{
    /// <summary>
    /// Generates status dashboard
    /// </summary>
    public static class DashboardGenerator
    {
        /// <summary>
        /// Method for generating custom dashboards.
        /// </summary>
        public static StatusDashboard GenerateDashboard(IApplicationLicense license, IEnumerable<IEKModule> modules, DashboardList modulesDashboard,
            DashboardList advancedSettings)
        {
            DashboardContentCollection innerContents;

            var dashboard = new StatusDashboard();

            // Stays null when modules is null. Otherwise it is a lazy query, evaluated whenever
            // the license panel enumerates it.
            var moduleNames =
                modules?.Where(module => module != null && module.Status != ModuleStatus.NotLoaded)
                    .Select(module => module.Name);

            innerContents = new DashboardContentCollection
            {
                new DashboardCustomContent("<h2>Application license</h2>"),
                license.GenerateLicensePanel(moduleNames),
                new DashboardCustomContent("<h2>Modules</h2>"),
                modulesDashboard
            };

            // The whole collection built above is added to the dashboard as a single content
            // entry.
            dashboard.Contents ??= new DashboardContentCollection();
            dashboard.Contents.Add(innerContents);

            return dashboard;
        }
    }
}
