/*
 * Builds a dashboard list item like the library one, but sets the content element's style so its
 * text wraps normally. If generating or patching throws, it returns a fixed empty list-item
 * skeleton instead.
 */
using MFiles.VAF.Configuration.Domain.Dashboards;
using System;
using System.Xml;

namespace Fenleno.ExtensionKit.VAF.Dashboard
{
    internal class DashboardListItemWithNormalWhitespace : DashboardListItem
    {
        public override XmlDocumentFragment Generate(XmlDocument xml)
        {
            try
            {
                XmlDocumentFragment generated = base.Generate(xml);
                // Only the first top-level li and its first child whose class is exactly "content"
                // are patched. If either is missing, the fragment comes back unchanged.
                var el = generated.SelectNodes("li")?[0] as XmlElement;
                if (el != null)
                {
                    var contentTag = el.SelectNodes("*[@class=\"content\"]")?[0] as XmlElement;
                    if (contentTag != null)
                    {
                        contentTag.SetAttribute("style", "white-space: normal");
                    }
                }
                return generated;
            }
            catch (Exception)
            {
                // The fallback keeps the usual list-item markup with empty title and content, so
                // the dashboard still renders a row.
                return DashboardHelper.CreateFragment(xml, "<li class='primary-list-item'><div class='title-bar'><span class='command-bar'></span><span class='title'></span></div><div class='content'></div></li>");
            }
        }
    }
}
