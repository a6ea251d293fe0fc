/*
 * Abstract base for dashboard content: subclasses build the XML fragment, and shared hex color
 * constants are offered for primary, warning, error, success and disabled styling.
 */
using MFiles.VAF.Configuration.Domain.Dashboards;
using System.Xml;

namespace Fenleno.ExtensionKit.VAF.Dashboard
{
    public abstract class BaseDashboardContent : IDashboardContent
    {
        public const string PrimaryColor = "#808286";
        public const string WarnColor = "#ffa007";
        public const string ErrColor = "#dc3545";
        public const string OkColor = "#18a558";
        public const string DisabledColor = "#ccc";

        public abstract XmlDocumentFragment Generate(XmlDocument xml);
    }
}
