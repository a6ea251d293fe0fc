// Stand-in for MFiles.VAF.Extensions.Dashboards (not served here): the dashboard attributes on task
// processors (ShowOnDashboard/HideOnDashboard) and DashboardCustomContentEx, raw HTML in a styled span.
using System;
using System.Xml;
using MFiles.VAF.Configuration.Domain.Dashboards;

namespace MFiles.VAF.Extensions.Dashboards
{
    /// <summary>Shows a task processor's queue on the dashboard under a name.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public partial class ShowOnDashboardAttribute : Attribute
    {
        public ShowOnDashboardAttribute(string name) { Name = name; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>Whether the dashboard offers a "run now" command for the processor.</summary>
        public bool ShowRunCommand { get; set; }
        public string RunCommandDisplayText { get; set; } = "Run now";
        public int Order { get; set; }
    }

    /// <summary>Keeps a task processor off the dashboard.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public partial class HideOnDashboardAttribute : Attribute
    {
    }

    /// <summary>Raw HTML, rendered inside a span so that styles and attributes apply to it inline.</summary>
    public partial class DashboardCustomContentEx : DashboardCustomContent
    {
        public DashboardCustomContentEx() { }
        public DashboardCustomContentEx(string content) : base(content) { }

        protected override XmlDocumentFragment GenerateXmlDocumentFragment(XmlDocument xml)
        {
            var fragment = xml.CreateDocumentFragment();
            var span = xml.CreateElement("span");
            span.AppendChild(DashboardHelper.CreateFragment(xml, Content ?? ""));
            fragment.AppendChild(span);
            return fragment;
        }
    }
}
