/*
 * Renders a list item through the base DashboardListItem, then adds an inline white-space: normal
 * style to the item's content div; if anything throws, a fixed empty list item is returned
 * instead.
 */
using MFiles.VAF.Configuration.Domain.Dashboards;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Fenleno.ExtensionKit.Common.Dashboard
{
	/// <summary>
	/// List item with allowed new lines etc.
	/// </summary>
	public class DashboardListItemWithNormalWhitespace : DashboardListItem
	{
		/// <inheritdoc/>
		public override XmlDocumentFragment Generate(XmlDocument xml)
		{
			try
			{
				XmlDocumentFragment fragment = base.Generate(xml);

				// Only the first top-level li is changed, and only its first child whose class is
				// exactly "content"; if either is missing, the fragment is returned unchanged.
				XmlElement liElement = (XmlElement)fragment.SelectNodes("li")?[0];
				if (liElement != null)
				{
					XmlElement contentDiv = (XmlElement)liElement.SelectNodes("*[@class=\"content\"]")?[0];
					contentDiv?.SetAttribute("style", "white-space: normal");
				}

				return fragment;
			}
			catch (Exception err)
			{
				// Fallback to empty li
				return DashboardHelper.CreateFragment(xml, $"<li class='primary-list-item'><div class='title-bar'><span class='command-bar'></span><span class='title'></span></div><div class='content'></div></li>");
			}
		}        
	}
}
