// Stand-in for Aspose.Cells (Aspose's spreadsheet library): the PDF output of Workbook.Save(..., Pdf).
// A PLAIN rendering, not Excel's print layout: each sheet's used cells are written as a text table
// (Helvetica, column widths from the text length) on A4 landscape pages of up to 40 rows, one sheet after
// the other. The PDF file is written directly (PDF 1.4, standard fonts, WinAnsi text).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Aspose.Cells
{
    internal static partial class PdfWriter
    {
        const double PageWidth = 842, PageHeight = 595, Margin = 36, RowHeight = 13, FontSize = 8;
        const int RowsPerPage = 40;

        public static void Write(Workbook book, Stream output)
        {
            var pages = new List<string>();
            foreach (var sheet in book.Worksheets)
            {
                var rows = Math.Max(sheet.Cells.MaxDataRow + 1, 1);
                var cols = Math.Max(sheet.Cells.MaxDataColumn + 1, 1);
                var text = new string[rows, cols];
                var widths = new double[cols];
                for (var r = 0; r < rows; r++)
                    for (var c = 0; c < cols; c++)
                    {
                        text[r, c] = sheet.Cells[r, c].StringValue ?? string.Empty;
                        widths[c] = Math.Min(200, Math.Max(widths[c], 6 + text[r, c].Length * FontSize * 0.5));
                    }
                for (var start = 0; start < rows; start += RowsPerPage)
                {
                    var sb = new StringBuilder();
                    sb.Append("0.8 g 0.5 w\n");
                    var y = PageHeight - Margin;
                    sb.Append("BT /F1 ").Append(F(FontSize + 2)).Append(" Tf 0 g ").Append(F(Margin)).Append(' ').Append(F(y)).Append(" Td (")
                      .Append(Escape(sheet.Name)).Append(") Tj ET\n");
                    y -= RowHeight * 1.5;
                    for (var r = start; r < Math.Min(rows, start + RowsPerPage); r++)
                    {
                        var x = Margin;
                        // Columns that do not fit before the right margin are cut short or
                        // dropped, not continued on further pages as Aspose.Cells does when it
                        // splits a wide sheet.
                        for (var c = 0; c < cols && x < PageWidth - Margin; c++)
                        {
                            var w = Math.Min(widths[c], PageWidth - Margin - x);
                            sb.Append("0.8 G ").Append(F(x)).Append(' ').Append(F(y - 3)).Append(' ').Append(F(w)).Append(' ').Append(F(RowHeight)).Append(" re S\n");
                            var s = text[r, c];
                            var maxChars = (int)((w - 4) / (FontSize * 0.5));
                            if (s.Length > maxChars) s = s.Substring(0, Math.Max(0, maxChars));
                            if (s.Length > 0)
                                sb.Append("BT /F1 ").Append(F(FontSize)).Append(" Tf 0 g ").Append(F(x + 2)).Append(' ').Append(F(y)).Append(" Td (")
                                  .Append(Escape(s)).Append(") Tj ET\n");
                            x += w;
                        }
                        y -= RowHeight;
                    }
                    pages.Add(sb.ToString());
                }
            }
            if (pages.Count == 0) pages.Add(string.Empty);

            var enc = Encoding.GetEncoding(1252);
            var objects = new List<string>();
            // 1 catalog, 2 pages, 3 font, then page + content pairs.
            var kids = new StringBuilder();
            for (var i = 0; i < pages.Count; i++) kids.Append(4 + 2 * i).Append(" 0 R ");
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add("<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>");
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            for (var i = 0; i < pages.Count; i++)
            {
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + F(PageWidth) + " " + F(PageHeight) + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                objects.Add("<< /Length " + enc.GetByteCount(pages[i]) + " >>\nstream\n" + pages[i] + "\nendstream");
            }
            var body = new MemoryStream();
            void Put(string s) { var b = enc.GetBytes(s); body.Write(b, 0, b.Length); }
            Put("%PDF-1.4\n");
            var offsets = new List<long>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(body.Length);
                Put((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            var xref = body.Length;
            var xr = new StringBuilder();
            xr.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var o in offsets) xr.Append(o.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            xr.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            Put(xr.ToString());
            body.Position = 0;
            body.CopyTo(output);
        }

        static string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

        static string Escape(string s)
        {
            var sb = new StringBuilder();
            foreach (var ch in s)
            {
                if (ch == '(' || ch == ')' || ch == '\\') sb.Append('\\').Append(ch);
                else if (ch == '\r' || ch == '\n' || ch == '\t') sb.Append(' ');
                else sb.Append(ch < 256 || Encoding.GetEncoding(1252).GetBytes(new[] { ch })[0] != '?' ? ch : '?');
            }
            return sb.ToString();
        }
    }
}
