/*
 * Stamps overlays onto a PDF by importing each page of a source stream into a new document,
 * drawing every overlay whose page filter selects that page, and saving the result to a
 * destination stream. CreateFile walks the pages with a 1-based counter and hands each one to
 * CreatePage. CreatePage asks FilterPages which page numbers an overlay applies to and draws only
 * on a match. Overlays are not disposed here; callers release them through Dispose. GetImage loads
 * an XImage from a path or a stream.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Models;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers
{
    public static class PdfHelpers
    {
        public enum Anchor
        {
            TopLeft,
            TopCenter,
            TopRight,
            BottomLeft,
            BottomCenter,
            BottomRight
        }

        public enum PageFilter
        {
            All,
            Even,
            Odd,
            First,
            Last
        }

        /// <summary>
        /// Checks the path before loading, so a blank or missing path fails with its own message
        /// rather than a loader error.
        /// </summary>
        public static XImage GetImage(string imagePath)
        {
            if (string.IsNullOrWhiteSpace(imagePath))
            {
                throw new Exception("Empty image path.");
            }

            if (!System.IO.File.Exists(imagePath))
            {
                throw new Exception("Image does not exist.");
            }

            return XImage.FromFile(imagePath);
        }

        public static XImage GetImage(Stream imageStream)
        {
            if (imageStream == null)
            {
                throw new Exception("Empty image stream.");
            }

            return XImage.FromStream(imageStream);
        }

        public static void CreateFile(Stream sourceStream,
                                      Stream destStream,
                                      IEnumerable<PdfOverlay> overlays)
        {
            // A null or empty overlay set returns without reading the source or writing anything
            // to destStream.
            if (overlays is null)
            {
                return;
            }

            if (!overlays.Any())
            {
                return;
            }

            PdfDocument originalPdf = null;
            PdfDocument newPdf = null;

            try
            {
                var pageCounter = 0;

                // Import mode lets pages be copied into another document.
                originalPdf = PdfReader.Open(sourceStream, PdfDocumentOpenMode.Import);

                newPdf = new PdfDocument();

                foreach (var originalPage in originalPdf.Pages)
                {
                    // Incremented before the call, so the first page is numbered 1, matching the
                    // numbering FilterPages returns.
                    pageCounter++;

                    CreatePage(originalPdf, newPdf, originalPage, overlays, pageCounter);
                }

                newPdf.Save(destStream);

            }
            catch (Exception exception)
            {
                // Any failure while opening, drawing or saving is rethrown with the original
                // exception kept as the inner exception.
                throw new Exception("Error constructing PDF file.", exception);
            }
            finally
            {
                // Both documents are closed even when a step fails, but the streams are left open
                // for the caller.
                if(newPdf != null)
                {
                    newPdf.Close();
                }

                if(originalPdf != null)
                {
                    originalPdf.Close();
                    originalPdf.Dispose();
                }
            }
        }

        private static void CreatePage(PdfDocument originalPdf,
                                       PdfDocument newPdf,
                                       PdfSharp.Pdf.PdfPage originalPage, 
                                       IEnumerable<PdfOverlay> overlays,
                                       int pageNo)
        {
            XGraphics gfx = null;

            try
            {
                // Adding a page from another document places a copy in newPdf, so drawing targets
                // that copy.
                PdfSharp.Pdf.PdfPage page = newPdf.AddPage(originalPage);

                gfx = XGraphics.FromPdfPage(page);

                foreach (var overlay in overlays)
                {
                    // Page numbers are recomputed from the original page count for every overlay
                    // on every page. If Pages is null the list is empty, so nothing is drawn.
                    var pageNumbers = originalPdf.Pages?.Cast<PdfSharp.Pdf.PdfPage>()?.FilterPages(overlay.PageFilter) ?? new List<int>();

                    if (!pageNumbers.Contains(pageNo))
                    {
                        continue;
                    }

                    overlay.Draw(page, gfx);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Disposing the graphics object ends drawing on this page before the next page is
                // added.
                if(gfx != null)
                {
                    gfx.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns 1-based page numbers. For 5 pages, All gives 1 to 5, Even gives 2 and 4, Odd
        /// gives 1, 3 and 5, First gives 1 and Last gives 5. First yields 1 whatever the count.
        /// </summary>
        public static IEnumerable<int> FilterPages(this IEnumerable<PdfSharp.Pdf.PdfPage> pages, PageFilter filter)
        {
            switch (filter)
            {
                case PageFilter.All:
                    return Enumerable.Range(1, pages.Count());
                case PageFilter.Even:
                    return Enumerable.Range(1, pages.Count()).Where(i => i % 2 == 0);
                case PageFilter.Odd:
                    return Enumerable.Range(1, pages.Count()).Where(i => i % 2 != 0);
                case PageFilter.First:
                    return Enumerable.Range(1, 1);
                case PageFilter.Last:
                    return Enumerable.Range(pages.Count(), 1);
                default:
                    return Enumerable.Range(1, pages.Count()); ;
            }
        }

        /// <summary>
        /// Lazily yields alternate items. For a, b, c, d, takeFirst true gives a and c, and false
        /// gives b and d.
        /// </summary>
        public static IEnumerable<T> EverySecond<T>(this IEnumerable<T> enumerable, bool takeFirst = true)
        {
            bool isSecond = !takeFirst;
            foreach (T obj in enumerable)
            {
                if (!isSecond)
                    yield return obj;
                isSecond = !isSecond;
            }
        }

        /// <summary>
        /// A null collection or null entries are skipped, and each remaining overlay is disposed in
        /// order.
        /// </summary>
        public static void Dispose(IEnumerable<PdfOverlay> overlays)
        {
            if (overlays is null)
            {
                return;
            }

            foreach (var overlay in overlays)
            {
                if (overlay is null)
                {
                    continue;
                }

                overlay.Dispose();
            }
        }
    }
}
