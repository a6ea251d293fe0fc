/*
 * Plain data holder with a show flag, a URL, a dashboard name, an error text and a dashboard type;
 * it has no logic of its own.
 */
namespace Fenleno.ExtensionKit.Modules.EmbeddedDashboards.Models
{
    public class DashboardDisplayResponse
    {
        public bool ShowDashboard { get; set; }
        public string Url { get; set; }
        public string DashboardName { get; set; }
        public string Error { get; set; }
        public string DashboardType { get;set; }
    }
}
