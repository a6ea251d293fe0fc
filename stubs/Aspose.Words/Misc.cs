// Stand-in for the small Aspose.Words namespaces the parts use: Loading (LoadOptions), Saving (SaveOptions,
// OoxmlSaveOptions, PdfSaveOptions), Rendering (PageInfo), Fields and Layout (LayoutCollector over the
// simple page layout of PdfRender.cs).
using System;
using System.Linq;

namespace Aspose.Words.Loading
{
    public partial class LoadOptions
    {
        public LoadOptions() { }
        public LoadOptions(string password) { Password = password; }
        public string Password { get; set; }
        public LoadFormat LoadFormat { get; set; } = LoadFormat.Auto;
        public string BaseUri { get; set; }
    }
}

namespace Aspose.Words.Saving
{
    public enum OoxmlCompliance { Ecma376_2006, Iso29500_2008_Transitional, Iso29500_2008_Strict }

    public abstract partial class SaveOptions
    {
        public abstract SaveFormat SaveFormat { get; set; }
        public bool PrettyFormat { get; set; }
        public bool UpdateFields { get; set; } = true;
        public static SaveOptions CreateSaveOptions(SaveFormat saveFormat)
        {
            switch (saveFormat)
            {
                case SaveFormat.Pdf: return new PdfSaveOptions();
                case SaveFormat.Doc: case SaveFormat.Dot: return new DocSaveOptions(saveFormat);
                case SaveFormat.Text: return new TxtSaveOptions();
                // Every format other than Pdf, Doc, Dot and Text gets an OoxmlSaveOptions carrying
                // that format in this stub, whereas Aspose.Words returns the matching options
                // class, such as HtmlSaveOptions for Html or RtfSaveOptions for Rtf.
                default: return new OoxmlSaveOptions(saveFormat);
            }
        }
        public static SaveOptions CreateSaveOptions(string fileName) => CreateSaveOptions(Document.SaveFormatFromExtension(System.IO.Path.GetExtension(fileName)));
    }

    public partial class OoxmlSaveOptions : SaveOptions
    {
        public OoxmlSaveOptions() { }
        public OoxmlSaveOptions(SaveFormat saveFormat) { SaveFormat = saveFormat; }
        public override SaveFormat SaveFormat { get; set; } = SaveFormat.Docx;
        /// <summary>When set, the saved package is encrypted with this password (not supported: refused).</summary>
        public string Password { get; set; }
        public OoxmlCompliance Compliance { get; set; } = OoxmlCompliance.Ecma376_2006;
    }

    public partial class DocSaveOptions : SaveOptions
    {
        public DocSaveOptions() { }
        public DocSaveOptions(SaveFormat saveFormat) { SaveFormat = saveFormat; }
        public override SaveFormat SaveFormat { get; set; } = SaveFormat.Doc;
        public string Password { get; set; }
    }

    public partial class TxtSaveOptions : SaveOptions
    {
        public override SaveFormat SaveFormat { get; set; } = SaveFormat.Text;
    }

    public partial class PdfSaveOptions : SaveOptions
    {
        public override SaveFormat SaveFormat { get; set; } = SaveFormat.Pdf;
        public PageSet PageSet { get; set; }
        public bool EmbedFullFonts { get; set; }
    }

    public partial class PageSet
    {
        public PageSet(params int[] pages) { Pages = pages ?? new int[0]; }
        internal int[] Pages;
    }
}

namespace Aspose.Words.Rendering
{
    public partial class PageInfo
    {
        internal PageInfo(float width, float height) { WidthInPoints = width; HeightInPoints = height; }
        public float WidthInPoints { get; }
        public float HeightInPoints { get; }
        public bool Landscape => WidthInPoints > HeightInPoints;
        public System.Drawing.SizeF SizeInPoints => new System.Drawing.SizeF(WidthInPoints, HeightInPoints);
    }
}

namespace Aspose.Words.Layout
{
    /// <summary>Page numbers of nodes in the simple layout (1-based, like the real collector).</summary>
    public partial class LayoutCollector
    {
        public LayoutCollector(Document doc) { Document = doc; }
        public Document Document { get; set; }
        private DocumentLayout _layout;
        private DocumentLayout L => _layout ?? (_layout = DocumentLayout.Build(Document));
        public int GetStartPageIndex(Node node) => L.StartPageOf(node) + 1;
        public int GetEndPageIndex(Node node) => L.EndPageOf(node) + 1;
        public int GetNumPagesSpanned(Node node) => GetEndPageIndex(node) - GetStartPageIndex(node);
        public void Clear() { _layout = null; }
    }
}
