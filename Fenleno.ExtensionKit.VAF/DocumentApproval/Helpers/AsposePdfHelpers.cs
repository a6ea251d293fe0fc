/*
 * Aspose.Pdf routines that write a copy of a PDF with watermark overlays drawn on chosen pages,
 * plus helpers that strip all stamps and outline a text fragment. CreateFile walks the source
 * pages in order and copies each one into a new document. On each copy it lets every overlay draw
 * whose page filter includes that 1-based page number.
 */
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using Aspose.Pdf.Text;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers
{
    public static class AsposePdfHelpers
    {
        public static void RemoveStamps(string inputFile, string outputFile)
        {
            var pdfContentEditor = new PdfContentEditor();
            var page = 1;
            Document doc = new Document(inputFile);

            pdfContentEditor.BindPdf(inputFile);
            // The loaded document is used only to count pages; stamps are read and deleted through
            // the editor bound to the same file.
            while (page <= doc.Pages.Count)
            {
                var stamps = pdfContentEditor.GetStamps(page);
                // All stamps found on the page are deleted in one call, addressed by their index
                // on that page.
                var stampIndexes = stamps?.Select(s => s.IndexOnPage)?.ToArray() ?? new int[0];
                if (stampIndexes.Any())
                    pdfContentEditor.DeleteStamp(page, stampIndexes);
                ++page;
            }

            pdfContentEditor.Save(outputFile);

        }
        public static void DrawBorder(string inputFile, string outputFile, TextFragment fragment, System.Drawing.Color color)
        {
            var pdfContentEditor = new PdfContentEditor();
            Document doc = new Document(inputFile);
            LineInfo li = new LineInfo();
            li.LineColor = color;
            pdfContentEditor.BindPdf(inputFile);
            // The vertices trace the fragment's rectangle in the order lower-left, upper-left,
            // upper-right, lower-right.
            li.VerticeCoordinate = new float[] { (float)fragment.Rectangle.LLX, (float)fragment.Rectangle.LLY, (float)fragment.Rectangle.LLX, (float)fragment.Rectangle.URY, (float)fragment.Rectangle.URX, (float)fragment.Rectangle.URY, (float)fragment.Rectangle.URX, (float)fragment.Rectangle.LLY};
            li.Visibility = true;
            pdfContentEditor.CreatePolygon(li,fragment.Page.Number,new System.Drawing.Rectangle(0,0,0,0), null);
            pdfContentEditor.Save(outputFile);
        }

        public static void CreateFile(string sourceFile, string destFile, IEnumerable<AsposePdfOverlay> overlays)
        {
            Document sourcePdf = null;

            try
            {
                // Open source PDF
                sourcePdf = new Document(sourceFile);

                // Create a new PDF
                Document newPdf = new Document();

                // Materializing the overlays stops a lazy sequence from being re-evaluated for
                // each page. Null becomes an empty list, and in that case the pages are still
                // copied and saved without any drawing.
                overlays = overlays != null ? overlays.ToList() : null;
                if (overlays == null)
                    overlays = new List<AsposePdfOverlay>();
                    
                List<AsposePdfOverlay> data = overlays.ToList();

                int pageIndex = 0;
                foreach (var page in sourcePdf.Pages)
                {
                    pageIndex++;
                    CreatePage(sourcePdf, newPdf, page, data, pageIndex);
                }
                newPdf.Save(destFile);
            }
            catch (Exception ex)
            {
                // Any failure, including one in opening or saving, is rethrown wrapped, with the
                // original as the inner exception.
                throw new Exception("Error constructing PDF file.", ex);
            }
            finally
            {
                if (sourcePdf != null)
                    sourcePdf.Dispose();
            }
        }

        static void CreatePage(Document originalPdf, Document newPdf, Page originalPage, IEnumerable<AsposePdfOverlay> overlays, int pageNo)
        {
            // Add the original page
            Page newPage = newPdf.Pages.Add(originalPage);

            foreach (var overlay in overlays)
            {
                // The matching page numbers are recomputed for every overlay on every page. For a
                // 5-page source with an Even filter they are 2 and 4, so the overlay draws only
                // when pageNo is 2 or 4.
                var pages = originalPdf.Pages?.Cast<Page>().FilterPages(overlay.PageFilter) ?? new List<int>();

                if (pages.Contains(pageNo))
                    overlay.Draw(newPage);
            }
        }
    }
}
