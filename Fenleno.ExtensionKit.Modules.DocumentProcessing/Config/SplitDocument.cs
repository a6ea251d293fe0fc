/*
 * Describes one piece cut from a source document: its page range, its running number used in file
 * names, and the Aspose PDF or Word document holding those pages.
 */
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    public abstract class SplitDocument
    {
        public int StartPage { get; set; }

        public int EndPage { get; set; }

        public int DocumentNumber { get; set; }
    }

    public class SplitDocumentPdf : SplitDocument
    {
        public Aspose.Pdf.Document Document { get; set; }
    }

    public class SplitDocumentWord : SplitDocument
    {
        public Aspose.Words.Document Document { get; set; }
    }
}
