// Stand-in for MFiles.VAF.Configuration.Domain.Dashboards: dashboard building blocks that render
// themselves to HTML (an XmlDocument holding XHTML), as the vault application dashboard shows them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using MFiles.VAF.Configuration.Domain;

namespace MFiles.VAF.Configuration.Domain.Dashboards
{
	/// <summary>Anything that can be put on a dashboard.</summary>
	public interface IDashboardContent
	{
		XmlDocumentFragment Generate(XmlDocument xml);
	}

	/// <summary>CSS styles / HTML attributes of an element.</summary>
	public partial class DashboardStyleCollection : Dictionary<string, string>
	{
		public void AddOrUpdate(string key, string value) { this[key] = value; }
		public string ToCss() => string.Join(" ", this.Where(kv => kv.Value != null).Select(kv => kv.Key + ": " + kv.Value + ";"));
	}

	/// <summary>Base of the dashboard elements: styles and attributes applied on the root element.</summary>
	public abstract partial class DashboardContentBase : IDashboardContent
	{
		public string ID { get; set; }
		public DashboardStyleCollection Styles { get; } = new DashboardStyleCollection();
		public DashboardStyleCollection Attributes { get; } = new DashboardStyleCollection();
		public List<string> CssClasses { get; } = new List<string>();

		protected abstract XmlDocumentFragment GenerateXmlDocumentFragment(XmlDocument xml);

		public virtual XmlDocumentFragment Generate(XmlDocument xml)
		{
			var fragment = GenerateXmlDocumentFragment(xml);
			var root = fragment?.ChildNodes.OfType<XmlElement>().FirstOrDefault();
			if (root != null)
				ApplyTo(root);
			return fragment;
		}

		/// <summary>Writes the id, classes, styles and attributes onto an element.</summary>
		protected void ApplyTo(XmlElement element)
		{
			if (!string.IsNullOrEmpty(ID)) element.SetAttribute("id", ID);
			if (CssClasses.Count > 0)
			{
				var existing = element.GetAttribute("class");
				element.SetAttribute("class", (existing + " " + string.Join(" ", CssClasses)).Trim());
			}
			foreach (var a in Attributes)
				element.SetAttribute(a.Key, a.Value ?? "");
			if (Styles.Count > 0)
			{
				var existing = element.GetAttribute("style");
				element.SetAttribute("style", (string.IsNullOrEmpty(existing) ? "" : existing.TrimEnd(';') + "; ") + Styles.ToCss());
			}
		}

		public override string ToString() => DashboardHelper.ToXmlString(this);
	}

	/// <summary>Content given as raw HTML.</summary>
	public partial class DashboardCustomContent : DashboardContentBase
	{
		public DashboardCustomContent() { }
		public DashboardCustomContent(string content) { Content = content; }
		public string Content { get; set; }

		protected override XmlDocumentFragment GenerateXmlDocumentFragment(XmlDocument xml)
		{
			// Wrapped in a div so that styles and attributes have an element to go on.
			var fragment = xml.CreateDocumentFragment();
			var div = xml.CreateElement("div");
			div.AppendChild(DashboardHelper.CreateFragment(xml, Content ?? ""));
			fragment.AppendChild(div);
			return fragment;
		}
	}

	/// <summary>An ordered collection of contents, itself a content.</summary>
	public partial class DashboardContentCollection : List<IDashboardContent>, IDashboardContent
	{
		public DashboardContentCollection() { }
		public DashboardContentCollection(IEnumerable<IDashboardContent> contents) : base(contents ?? Enumerable.Empty<IDashboardContent>()) { }

		public XmlDocumentFragment Generate(XmlDocument xml)
		{
			var fragment = xml.CreateDocumentFragment();
			foreach (var c in this)
			{
				var f = c?.Generate(xml);
				if (f != null) fragment.AppendChild(f);
			}
			return fragment;
		}

		public override string ToString() => DashboardHelper.ToXmlString(this);
	}

	/// <summary>Short status of a list item / panel: a status icon, a label and a description.</summary>
	public partial class DomainStatusSummary
	{
		public DomainStatus Status { get; set; } = DomainStatus.Undefined;
		public string Label { get; set; }
		public string Description { get; set; }
	}

	/// <summary>A command shown as a button or link on the dashboard.</summary>
	public partial class DashboardCommand
	{
		public string Title { get; set; }
		public string Tooltip { get; set; }
		public string Icon { get; set; }
		/// <summary>The client-side action: a domain command id, or a URL for a link.</summary>
		public string Command { get; set; }
		public string Url { get; set; }
		public DashboardStyleCollection Attributes { get; } = new DashboardStyleCollection();

		public virtual XmlElement Generate(XmlDocument xml)
		{
			XmlElement el;
			if (!string.IsNullOrEmpty(Url))
			{
				el = xml.CreateElement("a");
				el.SetAttribute("href", Url);
			}
			else
			{
				el = xml.CreateElement("button");
				el.SetAttribute("class", "dashboard-command");
				if (!string.IsNullOrEmpty(Command)) el.SetAttribute("data-command", Command);
			}
			if (!string.IsNullOrEmpty(Tooltip)) el.SetAttribute("title", Tooltip);
			foreach (var a in Attributes) el.SetAttribute(a.Key, a.Value ?? "");
			el.InnerText = Title ?? Command ?? "";
			return el;
		}
	}

	/// <summary>A command that runs a custom domain command (by its id) on the server.</summary>
	public partial class DomainCommand : DashboardCommand
	{
		public string DomainCommandID { get => Command; set => Command = value; }
	}

	/// <summary>A command that opens a URL.</summary>
	public partial class DashboardUrlCommand : DashboardCommand { }

	/// <summary>A list of panels.</summary>
	public partial class DashboardList : DashboardContentBase
	{
		public string Title { get; set; }
		public List<DashboardListItem> Items { get; set; } = new List<DashboardListItem>();

		protected override XmlDocumentFragment GenerateXmlDocumentFragment(XmlDocument xml)
		{
			var fragment = xml.CreateDocumentFragment();
			var ul = xml.CreateElement("ul");
			ul.SetAttribute("class", "list");
			if (!string.IsNullOrEmpty(Title))
				ul.SetAttribute("title", Title);
			foreach (var item in Items ?? new List<DashboardListItem>())
			{
				var f = item?.Generate(xml);
				if (f != null) ul.AppendChild(f);
			}
			fragment.AppendChild(ul);
			return fragment;
		}
	}

	/// <summary>One panel of a list: title, status, commands and inner content.</summary>
	public partial class DashboardListItem : DashboardContentBase
	{
		public string Title { get; set; }
		public DomainStatusSummary StatusSummary { get; set; }
		public IDashboardContent InnerContent { get; set; }
		public List<DashboardCommand> Commands { get; set; } = new List<DashboardCommand>();

		protected override XmlDocumentFragment GenerateXmlDocumentFragment(XmlDocument xml)
		{
			var fragment = xml.CreateDocumentFragment();
			var li = xml.CreateElement("li");
			li.SetAttribute("class", "primary-list-item");
			var titleBar = xml.CreateElement("div");
			titleBar.SetAttribute("class", "title-bar");
			var commandBar = xml.CreateElement("span");
			commandBar.SetAttribute("class", "command-bar");
			foreach (var c in Commands ?? new List<DashboardCommand>())
				if (c != null) commandBar.AppendChild(c.Generate(xml));
			titleBar.AppendChild(commandBar);
			var title = xml.CreateElement("span");
			title.SetAttribute("class", "title");
			title.InnerText = Title ?? "";
			titleBar.AppendChild(title);
			if (StatusSummary != null)
			{
				var status = xml.CreateElement("span");
				status.SetAttribute("class", "status status-" + StatusSummary.Status.ToString().ToLowerInvariant());
				status.InnerText = StatusSummary.Label ?? (StatusSummary.Status == DomainStatus.Undefined ? "" : StatusSummary.Status.ToString());
				titleBar.AppendChild(status);
			}
			li.AppendChild(titleBar);
			var content = xml.CreateElement("div");
			content.SetAttribute("class", "content");
			if (!string.IsNullOrEmpty(StatusSummary?.Description))
			{
				var p = xml.CreateElement("p");
				p.SetAttribute("class", "description");
				p.InnerText = StatusSummary.Description;
				content.AppendChild(p);
			}
			var inner = InnerContent?.Generate(xml);
			if (inner != null) content.AppendChild(inner);
			li.AppendChild(content);
			fragment.AppendChild(li);
			return fragment;
		}
	}

	/// <summary>A titled panel holding other content.</summary>
	public partial class DashboardPanel : DashboardContentBase
	{
		public string Title { get; set; }
		public IDashboardContent InnerContent { get; set; }
		public DomainStatusSummary StatusSummary { get; set; }
		public List<DashboardCommand> Commands { get; set; } = new List<DashboardCommand>();

		protected override XmlDocumentFragment GenerateXmlDocumentFragment(XmlDocument xml)
		{
			var item = new DashboardListItem { Title = Title, InnerContent = InnerContent, StatusSummary = StatusSummary, Commands = Commands };
			var fragment = xml.CreateDocumentFragment();
			var div = xml.CreateElement("div");
			div.SetAttribute("class", "panel");
			var f = item.Generate(xml);
			var li = f.FirstChild as XmlElement;
			// Same layout as a list item, in a div.
			if (li != null)
				while (li.HasChildNodes) div.AppendChild(li.FirstChild);
			fragment.AppendChild(div);
			return fragment;
		}
	}

	/// <summary>Kind of a table row.</summary>
	public enum DashboardTableRowType
	{
		Body = 0,
		Header = 1,
		Footer = 2
	}

	/// <summary>A table cell.</summary>
	public partial class DashboardTableCell : DashboardContentBase
	{
		public DashboardTableCell() { }
		public DashboardTableCell(IDashboardContent content) { InnerContent = content; }
		public DashboardTableCell(string html) { InnerContent = new DashboardCustomContent(html); }
		public IDashboardContent InnerContent { get; set; }
		public DashboardTableRowType RowType { get; set; }

		protected override XmlDocumentFragment GenerateXmlDocumentFragment(XmlDocument xml)
		{
			var fragment = xml.CreateDocumentFragment();
			var td = xml.CreateElement(RowType == DashboardTableRowType.Header ? "th" : "td");
			if (InnerContent is DashboardCustomContent cc)
			{
				// A plain custom content goes straight into the cell; its styles move onto the cell.
				td.AppendChild(DashboardHelper.CreateFragment(xml, cc.Content ?? ""));
				foreach (var s in cc.Styles) Styles[s.Key] = s.Value;
				foreach (var a in cc.Attributes) Attributes[a.Key] = a.Value;
			}
			else
			{
				var inner = InnerContent?.Generate(xml);
				if (inner != null) td.AppendChild(inner);
			}
			fragment.AppendChild(td);
			return fragment;
		}
	}

	/// <summary>A table row.</summary>
	public partial class DashboardTableRow : DashboardContentBase
	{
		public DashboardTableRowType RowType { get; set; }
		public List<DashboardTableCell> Cells { get; } = new List<DashboardTableCell>();

		public DashboardTableCell AddCell(IDashboardContent content)
		{
			var cell = content as DashboardTableCell ?? new DashboardTableCell(content);
			cell.RowType = RowType;
			Cells.Add(cell);
			return cell;
		}

		public DashboardTableCell AddCell(string html) => AddCell(new DashboardCustomContent(html));

		public List<DashboardTableCell> AddCells(params IDashboardContent[] contents) => (contents ?? new IDashboardContent[0]).Select(AddCell).ToList();

		public List<DashboardTableCell> AddCells(params string[] contents) => (contents ?? new string[0]).Select(AddCell).ToList();

		protected override XmlDocumentFragment GenerateXmlDocumentFragment(XmlDocument xml)
		{
			var fragment = xml.CreateDocumentFragment();
			var tr = xml.CreateElement("tr");
			foreach (var c in Cells)
			{
				c.RowType = RowType;
				tr.AppendChild(c.Generate(xml));
			}
			fragment.AppendChild(tr);
			return fragment;
		}
	}

	/// <summary>A table with header, body and footer rows.</summary>
	public partial class DashboardTable : DashboardContentBase
	{
		public List<DashboardTableRow> Rows { get; } = new List<DashboardTableRow>();

		public DashboardTableRow AddRow(DashboardTableRowType rowType = DashboardTableRowType.Body)
		{
			var row = new DashboardTableRow { RowType = rowType };
			Rows.Add(row);
			return row;
		}

		protected override XmlDocumentFragment GenerateXmlDocumentFragment(XmlDocument xml)
		{
			var fragment = xml.CreateDocumentFragment();
			var table = xml.CreateElement("table");
			foreach (var group in new[] { DashboardTableRowType.Header, DashboardTableRowType.Body, DashboardTableRowType.Footer })
			{
				var rows = Rows.Where(r => r.RowType == group).ToList();
				if (rows.Count == 0) continue;
				var section = xml.CreateElement(group == DashboardTableRowType.Header ? "thead" : group == DashboardTableRowType.Footer ? "tfoot" : "tbody");
				foreach (var r in rows) section.AppendChild(r.Generate(xml));
				table.AppendChild(section);
			}
			fragment.AppendChild(table);
			return fragment;
		}
	}

	/// <summary>The whole dashboard page.</summary>
	public partial class StatusDashboard
	{
		public string Title { get; set; }
		/// <summary>Seconds between automatic refreshes; 0 = none.</summary>
		public int RefreshInterval { get; set; }
		public DashboardContentCollection Contents { get; set; } = new DashboardContentCollection();

		public void AddContent(IDashboardContent content)
		{
			Contents ??= new DashboardContentCollection();
			Contents.Add(content);
		}

		/// <summary>The dashboard as an HTML document.</summary>
		public override string ToString()
		{
			var xml = new XmlDocument();
			var html = xml.CreateElement("html");
			xml.AppendChild(html);
			var head = xml.CreateElement("head");
			html.AppendChild(head);
			if (RefreshInterval > 0)
			{
				var meta = xml.CreateElement("meta");
				meta.SetAttribute("http-equiv", "refresh");
				meta.SetAttribute("content", RefreshInterval.ToString());
				head.AppendChild(meta);
			}
			if (!string.IsNullOrEmpty(Title))
			{
				var t = xml.CreateElement("title");
				t.InnerText = Title;
				head.AppendChild(t);
			}
			var body = xml.CreateElement("body");
			html.AppendChild(body);
			var f = Contents?.Generate(xml);
			if (f != null) body.AppendChild(f);
			return xml.OuterXml;
		}
	}

	/// <summary>Helpers to build dashboard XML.</summary>
	public static partial class DashboardHelper
	{
		static readonly HashSet<string> XmlEntities = new HashSet<string> { "amp", "lt", "gt", "quot", "apos" };

		/// <summary>Parses an HTML snippet into a fragment of the document; text that is not well-formed is kept as text.</summary>
		public static XmlDocumentFragment CreateFragment(XmlDocument xml, string html)
		{
			var fragment = xml.CreateDocumentFragment();
			if (string.IsNullOrEmpty(html)) return fragment;
			// HTML named entities (&nbsp; ...) are not XML: turn them into characters first.
			var text = Regex.Replace(html, @"&([A-Za-z][A-Za-z0-9]*);", m =>
			{
				if (XmlEntities.Contains(m.Groups[1].Value)) return m.Value;
				var decoded = WebUtility.HtmlDecode(m.Value);
				return decoded == m.Value ? "&amp;" + m.Value.Substring(1) : string.Concat(decoded.Select(c => "&#" + (int)c + ";"));
			});
			// Void HTML elements written without closing slash.
			text = Regex.Replace(text, @"<(br|hr|img|input|meta|link)(\s[^<>]*?)?(?<!/)>", "<$1$2/>", RegexOptions.IgnoreCase);
			try
			{
				fragment.InnerXml = text;
			}
			catch (XmlException)
			{
				fragment = xml.CreateDocumentFragment();
				fragment.AppendChild(xml.CreateTextNode(html));
			}
			return fragment;
		}

		/// <summary>Renders a content to its XML/HTML string.</summary>
		public static string ToXmlString(IDashboardContent content, bool indent = false)
		{
			if (content == null) return string.Empty;
			var xml = new XmlDocument();
			var root = xml.CreateElement("root");
			xml.AppendChild(root);
			var f = content.Generate(xml);
			if (f != null) root.AppendChild(f);
			if (!indent) return root.InnerXml;
			var sb = new StringBuilder();
			using (var w = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
				foreach (XmlNode n in root.ChildNodes) n.WriteTo(w);
			return sb.ToString();
		}

		/// <summary>A button that runs the custom domain command with the given id.</summary>
		public static DashboardCommand CreateDomainCommand(string title, string commandId, string tooltip = null)
			=> new DomainCommand { Title = title, Command = commandId, Tooltip = tooltip };
	}
}
