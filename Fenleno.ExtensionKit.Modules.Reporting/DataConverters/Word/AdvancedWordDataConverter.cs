/*
 * Builds a Word report from a set of parent objects and returns it as a .docx stream. For each
 * object a title paragraph is made from the configured placeholder text and style, followed by the
 * nodes added by GenerateParagraphContentData, all collected in one list. The list is then
 * combined into a single paragraph block, added to the document, and the whole document is saved
 * into memory.
 */
using MFiles.VAF.Common;
using System;
using System.IO;
using System.Collections.Generic;
using Aspose.Words;
using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Modules.Reporting.Config.AdvancedReport.AdvancedWordSettings;
using Fenleno.ExtensionKit.Modules.Reporting.Config.AdvancedReport.ParagraphContent;
using Fenleno.WordIntegration.Core;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Word
{
  public partial class AdvancedWordDataConverter : DataConverter
  {
    public Aspose.Words.Document Document { get; set; }
    public AdvancedWordSettings Settings { get; set; }
    public override string FileExtension => "docx";
    public AdvancedWordDataConverter(Aspose.Words.Document document, AdvancedWordSettings settings)
    {
      Settings = settings;
      Document = document;
    }
    protected override Stream ConvertData(DataTableForExport data)
    {
      // Only the object-based overload works; the base Convert wraps this exception like any
      // other.
      throw new NotSupportedException("ConvertData method is not supported.");
    }
    protected override Stream ConvertData(ObjVerEx source, ObjVerEx vaultSearch, System.Collections.Generic.HashSet<ObjVerEx> parentObjects, int searchTimeout)
    {
      if (Settings == null) Settings = new AdvancedWordSettings();
      List<Node> paragraphNodes = new List<Node>();
      foreach (ObjVerEx parentObject in parentObjects)
      {
        string paragraphTitle = parentObject?.ExpandPlaceholderText(Settings.ParagraphContentSettings.ParagraphTitle)?.ToString();
        // A custom style name wins when SetCustomStyle is on; otherwise the built-in style's enum
        // name is used.
        string paragraphStyle = Settings.ParagraphContentSettings.SetCustomStyle ? Settings.ParagraphContentSettings.CustomParagraphStyle : Settings.ParagraphContentSettings.BuiltInStyle.ToString();
        paragraphNodes.Add(Document.GenerateParagraph(paragraphTitle, paragraphStyle));
        GenerateParagraphContentData(source, vaultSearch, searchTimeout, paragraphNodes, parentObject);
      }
      IDataNode paragraph = Settings.ParagraphContentSettings.CreateParagraph(Document, paragraphNodes);
      Settings.ParagraphContentSettings.AddToDocument(paragraph, true);
      MemoryStream memoryStream = new MemoryStream();
      Document?.Save(memoryStream, SaveFormat.Docx);
      // Rewound so the caller reads the whole document; with no Document the stream stays empty.
      memoryStream.Position = 0L;
      return memoryStream;
    }
  }
}
