/*
 * Runs Aspose.Pdf operations on PDF files: it removes stamps from every page, draws a polygon
 * around a text fragment, and builds new documents with overlays applied. The path-based
 * CreateFile copies each source page into a fresh Document and lets every overlay draw on the copy
 * when the overlay's PageFilter, resolved by FilterPages, includes that page number. The
 * stream-based CreateFile passes one working MemoryStream through whole-document overlays in
 * sequence. Both CreateFile overloads wrap any failure in an InvalidOperationException.
 */
using Aspose.BarCode;
using Aspose.Pdf;
using Aspose.Pdf.Text;
using MFiles.VAF.Extensions;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Aspose.Pdf.Facades;
 
using Color = System.Drawing.Color;
using Rectangle = Aspose.Pdf.Rectangle;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers
{
    public static class AsposePdfHelpers
    {
        /// <summary>
        /// The input is opened twice: a Document only to count pages, and a PdfContentEditor that
        /// lists and deletes stamps and writes the result to outputFile.
        /// </summary>
        public static void RemoveStamps(string inputFile, string outputFile)
        {
            Document pdfDocument = new Document(inputFile);
            PdfContentEditor pdfContentEditor = new PdfContentEditor();
            pdfContentEditor.BindPdf(inputFile);

            // Pages are numbered from 1; if Pages is null the lifted comparison is false, so no
            // page is visited and the file is saved without changes.
            for (int pageNumber = 1; pageNumber <= pdfDocument.Pages?.Count; pageNumber++)
            {
                StampInfo[] stamps = pdfContentEditor.GetStamps(pageNumber);
                // Null stamps are skipped and a null array becomes empty, so every stamp's
                // IndexOnPage on the page is collected for one delete call.
                var stampsToRemove = stamps?.Where(s => s != null).Select(s => s.IndexOnPage).ToArray() ?? new int[] { };

                if (stampsToRemove.Any())
                {
                    pdfContentEditor.DeleteStamp(pageNumber, stampsToRemove);
                }
            }

            pdfContentEditor.Save(outputFile);
        }

        public static void DrawBorder(string inputFile, string outputFile, TextFragment fragment, Color color)
        {
            // Returns without writing outputFile when there is no fragment or no rectangle.
            if (fragment?.Rectangle == null)
                return;

            PdfContentEditor pdfContentEditor = new PdfContentEditor();
            pdfContentEditor.BindPdf(inputFile);
            LineInfo lineInfo = new LineInfo();
            lineInfo.LineColor = color;
            lineInfo.Visibility = true;
            // Corners run lower-left, upper-left, upper-right, lower-right, so the polygon follows
            // the rectangle's edges; LLX 10, LLY 20, URX 110, URY 40 gives (10,20), (10,40),
            // (110,40), (110,20).
            lineInfo.VerticeCoordinate = new float[] { (float)fragment.Rectangle.LLX, (float)fragment.Rectangle.LLY, (float)fragment.Rectangle.LLX, (float)fragment.Rectangle.URY, (float)fragment.Rectangle.URX, (float)fragment.Rectangle.URY, (float)fragment.Rectangle.URX, (float)fragment.Rectangle.LLY };
            pdfContentEditor.CreatePolygon(lineInfo, fragment.Page.Number, new System.Drawing.Rectangle(0, 0, 0, 0), null);
            pdfContentEditor.Save(outputFile);
        }

        public static void CreateFile(string sourceFile, string destFile, IEnumerable<AsposePdfOverlay> overlays)
        {
            Document originalPdf = null;

            try
            {
                originalPdf = new Document(sourceFile);

                // Returning here creates no destFile, and the finally block still disposes the
                // source.
                if (originalPdf.Pages == null)
                {
                    return;
                }

                Document newPdf = new Document();

                // Materialised once, so the loop in CreatePage reuses the same list for every page
                // instead of enumerating the caller's sequence again.
                overlays = overlays?.ToList() ?? new List<AsposePdfOverlay>();

                // Counted from 1 alongside the enumeration, so it matches the page numbers
                // FilterPages returns.
                int pageNo = 0;
                foreach (var page in originalPdf.Pages)
                {
                    pageNo++;
                    CreatePage(originalPdf, newPdf, page, overlays, pageNo);
                }

                newPdf.Save(destFile);

            }
            catch(Exception e)
            {
                throw new InvalidOperationException("Error constructing PDF file.", e);
            }
            finally
            {
              
                // Runs on success, early return and failure alike, so the source document is
                // always released.
                if (originalPdf != null)
                {
                    originalPdf.Dispose();
                }
            }
        }


        /// <summary>
        /// Applies overlays that work on the whole document stream (digital signatures) one after the
        /// other: each reads the PDF from the working stream and writes its result back into it. The
        /// final document is copied to destFile. Any failure is wrapped in an InvalidOperationException.
        /// </summary>
        public static void CreateFile(Stream sourceFile, Stream destFile, IEnumerable<AsposePdfOverlay<Stream>> overlays, Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.ModifiedDocumentInfo docInfo)
        {
            try
            {
                // The source is copied into a buffer, so each overlay reads the previous overlay's
                // output and the source stream is never written.
                using (var work = new MemoryStream())
                {
                    // Seekable sources are rewound; a non-seekable source is copied from its
                    // current position.
                    if (sourceFile.CanSeek) sourceFile.Position = 0;
                    sourceFile.CopyTo(work);

                    foreach (var overlay in overlays ?? new List<AsposePdfOverlay<Stream>>())
                    {
                        // Rewound before each overlay so it reads the PDF from the start; null
                        // overlays are skipped.
                        work.Position = 0;
                        overlay?.Draw(work);
                    }

                    work.Position = 0;
                    // The result is written at destFile's current position, which is not rewound
                    // here.
                    work.CopyTo(destFile);
                }
            }
            catch (Exception e)
            {
                // When docInfo is null the message simply has no filename.
                throw new InvalidOperationException($"Error constructing PDF file {docInfo?.Filename}.", e);
            }
        }

        private static void CreatePage(Document originalPdf, Document newPdf, Page originalPage, IEnumerable<AsposePdfOverlay> overlays, int pageNo)
        {
            // Any null argument means the page is skipped silently and nothing is added to newPdf.
            if (originalPdf == null || 
                newPdf == null || 
                originalPage == null|| 
                overlays == null)
            {
                return;
            }

            // Overlays draw on the page added to newPdf, not on the source page.
            var newPage = newPdf.Pages?.Add(originalPage);

            foreach (AsposePdfOverlay overlay in overlays)
            {
                if (overlay != null)
                {
                    // The range is recomputed for each page and overlay from the source's page
                    // count; Even on a 5-page file gives 2 and 4, so the overlay is drawn only on
                    // pages 2 and 4.
                    var pageRange = originalPdf.Pages.FilterPages(overlay.PageFilter) ?? new List<int>();

                    if (pageRange.Contains(pageNo))
                    {
                        overlay.Draw(newPage);
                    }
                }
            }
        }
    }
}
