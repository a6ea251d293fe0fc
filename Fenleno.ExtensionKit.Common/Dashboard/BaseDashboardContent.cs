/*
 * Abstract base for dashboard content that holds five shared hex colour constants; each subclass
 * implements Generate to build its XML fragment inside the given document.
 */
using System.Xml;
using MFiles.VAF.Configuration.Domain.Dashboards;

namespace Fenleno.ExtensionKit.Common.Dashboard
{
    public abstract class BaseDashboardContent
        : IDashboardContent
    {
        public const string PrimaryColor = "#808286";
        public const string WarnColor = "#ffa007";
        public const string ErrColor = "#dc3545";
        public const string OkColor = "#18a558";
        public const string DisabledColor = "#ccc";

        public abstract XmlDocumentFragment Generate(XmlDocument xml);
    }
}
