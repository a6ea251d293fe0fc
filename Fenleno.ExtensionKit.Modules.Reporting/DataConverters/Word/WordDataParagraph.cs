/*
 * Turns the rows of an exported data table into Aspose.Words nodes and places them in a document,
 * either at its start or where a placeholder paragraph stood. The settings constructor walks each
 * row and column and builds runs for the column name and value. GetNodes then wraps those runs in
 * one styled paragraph, or keeps them loose and ends them with a line break, depending on the
 * column's style type. The plain paths group the loose runs into paragraphs through
 * NodesToParagraphs. The advanced paths pass Nodes on directly.
 */
using Aspose.Words;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Modules.Reporting.Config;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Word
{
	public class WordDataParagraph : IDataNode
	{
		public DataTableForExport Data { get; set; }
		public WordExportSettings Settings { get; set; }
		/// <summary>
		/// Set only by the constructors, so it stays null when the settings constructor returns
		/// early; every reader falls back to an empty sequence.
		/// </summary>
		public IEnumerable<Node> Nodes { get; }
		public Document Document { get; set; }

		public WordDataParagraph(DocumentBase doc, List<Node> nodes)
		{
			Document = doc as Document;
			Nodes = nodes;
		}

		public WordDataParagraph(DocumentBase doc, DataTableForExport data, WordExportSettings settings)
		{
			Document = doc as Document;
			Data = data;
			Settings = settings != null ? settings : new WordExportSettings();

			var nodes = new List<Node>();
			// Returning here skips the assignment below, which leaves Nodes null rather than
			// empty.
			if (Data == null || data?.Rows == null) return;
			var columns = Data?.Columns.Cast<DataColumn>().ToList();

			for (var i = 0; i < data.Rows.Count; i++)
			{
				var dataRow = data.Rows[i];
				if (dataRow != null)
				{
					RowToNodes(nodes, dataRow, columns);
				}
			}

			Nodes = nodes;
		}

		private void RowToNodes(List<Node> nodes, DataRow row, List<DataColumn> columns)
		{
			if (columns == null) columns = new List<DataColumn>();
			foreach (var column in columns)
			{
				ColumnToNode(nodes, row, column);
			}
		}

		private void ColumnToNode(List<Node> nodes, DataRow row, DataColumn column)
		{
			// A column is skipped, adding no nodes, when its row or name is missing or its
			// settings lookup does not yield a ColumnSettings.
			if (row == null || column?.ColumnName == null || !(Data?.ColumnSettings?[column.ColumnName] is ColumnSettings columnSettings)) return;

			IEnumerable<Node> runs;
			if (columnSettings.ShowName)
			{
				var columnInfo = new Run(Document, $"{column.ColumnName}: ");
				if (columnInfo.Font != null)
				{
					columnInfo.Font.Bold = columnSettings.NameBold;
				}

				// For a column "Name" holding "Ann", this passes two runs: "Name: " (bold when
				// NameBold is set) and "Ann".
				runs = GetNodes(GetDocument(), Data, column, columnInfo, new Run(Document, $"{row[column.ColumnName]}"));
			}
			else
			{
				var content = row[column.ColumnName]?.ToString();
				runs = GetNodes(GetDocument(), Data, column, new Run(Document, content));
			}

			foreach (var node in runs ?? new Node[] { }) nodes?.Add(node);
		}

		private IEnumerable<Node> GetNodes(Document document, DataTableForExport data, DataColumn column, params Run[] runs)
		{
			var style = document.GetColumnStyle(data, column);
			// A column with no resolved style falls through to loose runs, the same as list and
			// table styles.
			switch (style?.Type)
			{
				case null:
					return RunsToList(runs);
				case StyleType.Paragraph:
					return new Node[] { RunsToParagraph(document, runs, style) };
				case StyleType.Character:
					return RunsToList(runs, style);
				case StyleType.List:
				case StyleType.Table:
				default:
					return RunsToList(runs);
			}
		}

		/// <summary>
		/// The trailing line break keeps each column's value on its own line when NodesToParagraphs
		/// later merges consecutive loose runs into one paragraph.
		/// </summary>
		private List<Run> RunsToList(Run[] runs, Style style = null)
		{
			var nodes = new List<Run>();
			for (var i = 0; i < (runs ?? new Run[] { }).Length; i++)
			{
				var run = runs?[i];

				if (run?.Font != null)
				{
					if (style != null && run.Font != null) run.Font.Style = style;
				}

				nodes.Add(run);
			}

			nodes.Add(new Run(Document, ControlChar.LineBreak));

			return nodes;
		}

		/// <summary>
		/// No line break is added here, because the paragraph itself ends the line.
		/// </summary>
		private static Paragraph RunsToParagraph(Document document, Run[] runs, Style style)
		{
			var paragraph = new Paragraph(document);
			if (paragraph.ParagraphFormat != null) paragraph.ParagraphFormat.Style = style;
			for (var i = 0; i < (runs ?? new Run[] { }).Length; i++)
			{
				paragraph.AppendChild(runs[i]);
			}

			return paragraph;
		}

		public Document GetDocument()
		{
			return Document;
		}

		public void AddToBeginning(bool advanced = false)
		{
			if (advanced)
			{
				GetDocument().AddToBeginningAdvanced((Nodes ?? new Node[] { }).ToArray());
				return;
			}

			var document = GetDocument();
			GetDocument()
				.AddToBeginning(NodesToParagraphs(document)
					?.ToArray() ?? new Paragraph[] { });
		}

		public void ReplacePlaceholder(string placeholder, bool advanced = false)
		{
			if (advanced)
			{
				ReplaceAdvancedPlaceholder(placeholder);
				return;
			}

			var document = GetDocument();
			var paragraph = document == null ? null : document.GetParagraphNode(placeholder);
			// When the placeholder is absent or detached, the document is left unchanged.
			if (paragraph?.ParentNode == null) return;

			// The placeholder paragraph's style and its first run's character style become the
			// defaults for nodes that carry no style of their own.
			var paragraphStyle = paragraph?.ParagraphFormat?.Style;
			var firstRunFromDoc = paragraph?.Runs?.FirstOrDefault() as Run;
			var charStyleFromDoc = firstRunFromDoc?.Font?.Style;

			var replacedParagraphNodes = NodesToParagraphs(document, paragraphStyle, charStyleFromDoc);
			var paragraphNodes = replacedParagraphNodes ?? new List<Paragraph>();

			foreach (var node in paragraphNodes)
			{
				// Each paragraph is inserted before the placeholder, so they keep their list order
				// and then take its place once it is removed.
				paragraph.ParentNode.InsertBefore(node, paragraph);
			}

			paragraph.Remove();
		}

		public void ReplaceAdvancedPlaceholder(string placeholder)
		{
			var document = GetDocument();
			var startNode = document?.GetParagraphNode(placeholder);
			if (startNode?.ParentNode == null) return;

			var section = (Section)startNode.GetAncestor(NodeType.Section);
			// The index is read before removal, so the inserted nodes fill the placeholder's slot,
			// and index++ keeps them in order. Deep clones leave the nodes in Nodes unattached.
			var index = section.Body.IndexOf(startNode);
			startNode.Remove();

			foreach (var node in Nodes ?? new Node[] { })
				section.Body.ChildNodes.Insert(index++, node.Clone(true));
		}

		private List<Paragraph> NodesToParagraphs(Document document, Style paraStyleFromDoc = null,
			Style charStyleFromDoc = null)
		{
			var paraStyle = document.GetDefaultParagraphStyle(paraStyleFromDoc, Settings);
			var charStyle = document.GetDefaultCharStyle(charStyleFromDoc);

			var paragraphs = new List<Paragraph>();
			Paragraph paragraph = null;

			// Consecutive runs are gathered into one new paragraph until a Paragraph node or the
			// end of the list flushes it. For example, Run, Run, Paragraph, Run becomes [new(Run,
			// Run), Paragraph, new(Run)].
			foreach (var node in Nodes ?? new List<Node>())
			{
				switch (node)
				{
					case Paragraph existingParagraph:
						if (paragraph != null)
						{
							paragraph.ApplyDefaultStyleIfNoneSet(paraStyle);
							paragraphs.Add(paragraph);
							paragraph = null;
						}

						existingParagraph.ApplyDefaultStyleIfNoneSet(paraStyle);
						paragraphs.Add(existingParagraph);
						break;

					case Run existingRun:
						paragraph = paragraph ?? new Paragraph(document);
						existingRun.ApplyDefaultStyleIfNoneSet(charStyle);
						paragraph.AppendChild(existingRun);
						break;
				}
			}

			if (paragraph != null)
			{
				paragraph.ApplyDefaultStyleIfNoneSet(paraStyle);
				paragraphs.Add(paragraph);
			}

			return paragraphs;
		}
	}
}
