/*
 * PDFsharp routine that writes a copy of a PDF with watermark overlays drawn over chosen pages.
 * Each source page is imported into a new document, and a graphics context is opened on the copy
 * in append mode. Every overlay whose page filter includes the 1-based page number draws through
 * that context, which is then disposed.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers
{
    /// <summary>
    /// HELP: https://www.pdfsharp.net/wiki/OverlayStatements.ashx
    /// </summary>
    public static class PdfSharpHelpers
    {
        public static void CreateFile(string sourceFile, string destFile, IEnumerable<PdfSharpOverlay> overlays)
        {
            PdfDocument sourcePdf = null;
            PdfDocument newPdf = null;

            try
            {
                overlays = overlays != null ? overlays.ToList() : null;
                if (overlays == null)
                    overlays = new List<PdfSharpOverlay>();

                List<PdfSharpOverlay> data = overlays.ToList();
                // With no overlays nothing is opened or saved, and the destination file is not
                // created.
                if (!data.Any())
                    return;
                // Open source PDF
                sourcePdf = PdfReader.Open(sourceFile, PdfDocumentOpenMode.Import);
                newPdf = new PdfDocument();

                int pageIndex = 0;
                // Page numbers count from 1 to match what FilterPages returns.
                foreach (var page in sourcePdf.Pages)
                {
                    pageIndex++;
                    CreatePage(sourcePdf, newPdf, page, data, pageIndex);
                }
                newPdf.Save(destFile);
            }
            catch (Exception ex)
            {
                throw new Exception("Error constructing PDF file.", ex);
            }
            finally
            {
                // Runs on success, on failure and on the early return; only documents that were
                // actually created are closed.
                if (newPdf != null)
                    newPdf.Close();
                if (sourcePdf != null)
                    sourcePdf.Close();
                if (sourcePdf != null)
                    sourcePdf.Dispose();
            }
        }

        static void CreatePage(PdfDocument originalPdf, PdfDocument newPdf, PdfPage originalPage, IEnumerable<PdfSharpOverlay> overlays, int pageNo)
        {
            XGraphics newXGfx = null;

            // Append mode makes the overlays draw on top of the copied page content instead of
            // replacing it.
            try
            {
                // Add the original page
                PdfPage newPage = newPdf.AddPage(originalPage);

                // Get a graphics object from the new page
                newXGfx = XGraphics.FromPdfPage(newPage, XGraphicsPdfPageOptions.Append);

                foreach (var overlay in overlays)
                {
                    var pages = originalPdf.Pages?.Cast<PdfPage>().FilterPages(overlay.PageFilter) ?? new List<int>();

                    if (pages.Contains(pageNo))
                        overlay.Draw(newPage, newXGfx);
                }


            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The graphics context is disposed once this page's overlays are drawn, even when
                // one of them throws.
                if (newXGfx != null)
                    newXGfx.Dispose();
            }

        }
    }
}
