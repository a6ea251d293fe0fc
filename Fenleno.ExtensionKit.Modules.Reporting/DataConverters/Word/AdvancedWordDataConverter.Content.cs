// The piece of AdvancedWordDataConverter that its ConvertData calls:
// GenerateParagraph (a titled paragraph in a named style) and GenerateParagraphContentData (the content
// configured under each paragraph: a table of objects found relative to the paragraph object, or a text line).
// It reads the settings classes ParagraphContentObjects, WordTableFormatExt,
// ParagraphFormatSettings and ExportDataExt.
using System;
using System.Collections.Generic;
using Aspose.Words;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.Reporting.Config.AdvancedReport.AdvancedWordSettings;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Word
{
  public partial class AdvancedWordDataConverter
  {
    private void GenerateParagraphContentData(ObjVerEx source, ObjVerEx vaultSearch, int searchTimeout, List<Node> paragraphNodes, ObjVerEx parentObject)
    {
      foreach (ParagraphContentObjects content in Settings.ParagraphContentSettings.ParagraphContentObjects ?? new List<ParagraphContentObjects>())
      {
        if (content == null)
          continue;
        switch (content.ParagraphContentType)
        {
          case ParagraphContentType.Table:
            WordTableFormatExt tableSettings = content.TableFormatSettings ?? new WordTableFormatExt();
            HashSet<ObjVerEx> objects = tableSettings.ExportTableData?.ObjectsForExport.Find(source, vaultSearch, parentObject, searchTimeout, true) ?? new HashSet<ObjVerEx>();
            DataTableForExport data = new Fenleno.ExtensionKit.Common.DataExport.DataGenerator().GetData(parentObject?.Vault ?? source?.Vault, objects, tableSettings.ExportTableData?.PropertiesForExport);
            var table = new WordDataTable(Document, data, new WordExportSettings
            {
              Format = Format.Table,
              TableFormatSettings = new WordTableFormat { IncludeHeader = tableSettings.IncludeHeader, EnumerateRows = tableSettings.EnumerateRows }
            });
            table.LeftIndent = tableSettings.LeftIndent;
            paragraphNodes.Add(table);
            break;
          case ParagraphContentType.Paragraph:
            ParagraphFormatSettings textSettings = content.ParagraphFormatSettings ?? new ParagraphFormatSettings();
            string text = parentObject?.ExpandPlaceholderText(textSettings.ParagraphText ?? string.Empty) ?? textSettings.ParagraphText;
            string style = textSettings.SetCustomStyle ? textSettings.CustomParagraphStyle : textSettings.BuiltInStyle.ToString();
            paragraphNodes.Add(Document.GenerateParagraph(text, style));
            break;
          default:
            throw new ArgumentOutOfRangeException(nameof(content.ParagraphContentType), "Invalid paragraph content type set in configuration.");
        }
      }
    }
  }

  public static class AdvancedWordDocumentExtensions
  {
    /// <summary>
    /// A paragraph holding one run of text, in the style of that name; a name that is no style of the document is
    /// taken as a built-in style identifier (for example "Heading1"), and an unknown one leaves the default style.
    /// </summary>
    public static Paragraph GenerateParagraph(this Document document, string text, string styleName)
    {
      var paragraph = new Paragraph(document);
      Style style = string.IsNullOrWhiteSpace(styleName) ? null : document?.Styles?[styleName];
      if (style == null && Enum.TryParse(styleName, out StyleIdentifier identifier))
        style = document?.Styles?[identifier];
      if (style != null && paragraph.ParagraphFormat != null)
        paragraph.ParagraphFormat.Style = style;
      paragraph.AppendChild(new Run(document, text ?? string.Empty));
      return paragraph;
    }
  }
}
