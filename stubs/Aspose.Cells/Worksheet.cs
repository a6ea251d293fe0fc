// Stand-in for Aspose.Cells (Aspose's spreadsheet library): WorksheetCollection, Worksheet and
// PageSetup (headers and footers), backed by ClosedXML worksheets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    /// <summary>The sheets of a workbook.</summary>
    public partial class WorksheetCollection : IEnumerable<Worksheet>
    {
        readonly Workbook _book;
        internal WorksheetCollection(Workbook book) { _book = book; }

        public int Count => _book.Xl.Worksheets.Count;

        /// <summary>Sheet by zero-based index.</summary>
        public Worksheet this[int index]
            => index < 0 || index >= Count ? throw new ArgumentOutOfRangeException(nameof(index)) : _book.Wrap(_book.Xl.Worksheet(index + 1));

        /// <summary>Sheet by name (case-insensitive); null when there is none.</summary>
        public Worksheet this[string sheetName]
            => sheetName != null && _book.Xl.Worksheets.TryGetWorksheet(sheetName, out var ws) ? _book.Wrap(ws) : null;

        public Worksheet Add(string sheetName)
            => _book.Wrap(_book.Xl.Worksheets.Add(sheetName));

        public int Add() => Add("Sheet" + (Count + 1)).Index;

        public void RemoveAt(string name)
        {
            var ws = this[name] ?? throw new ArgumentException("No worksheet " + name);
            _book.Forget(ws.Xl);
            ws.Xl.Delete();
        }

        public void Clear()
        {
            foreach (var ws in _book.Xl.Worksheets.ToList())
            {
                _book.Forget(ws);
                ws.Delete();
            }
        }

        /// <summary>The workbook-level or sheet-level named range, or null.</summary>
        public Range GetRangeByName(string rangeName)
        {
            if (string.IsNullOrWhiteSpace(rangeName)) return null;
            IXLDefinedName name = null;
            var local = rangeName;
            var bang = rangeName.LastIndexOf('!');
            if (bang > 0)
            {
                var sheet = this[rangeName.Substring(0, bang).Trim('\'')];
                local = rangeName.Substring(bang + 1);
                if (sheet != null) sheet.Xl.DefinedNames.TryGetValue(local, out name);
            }
            if (name == null) _book.Xl.DefinedNames.TryGetValue(local, out name);
            if (name == null)
                foreach (var ws in _book.Xl.Worksheets)
                    if (ws.DefinedNames.TryGetValue(local, out name)) break;
            var r = name?.Ranges?.FirstOrDefault();
            if (r == null) return null;
            var first = r.RangeAddress.FirstAddress;
            var last = r.RangeAddress.LastAddress;
            return new Range(_book.Wrap(r.Worksheet), first.RowNumber - 1, first.ColumnNumber - 1,
                last.RowNumber - first.RowNumber + 1, last.ColumnNumber - first.ColumnNumber + 1) { NameInternal = name.Name };
        }

        public IEnumerator<Worksheet> GetEnumerator() => _book.Xl.Worksheets.Select(_book.Wrap).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>One sheet of a workbook.</summary>
    public partial class Worksheet
    {
        internal IXLWorksheet Xl { get; }

        internal Worksheet(Workbook book, IXLWorksheet sheet)
        {
            Workbook = book;
            Xl = sheet;
            Cells = new Cells(this);
            PageSetup = new PageSetup(sheet);
        }

        public Workbook Workbook { get; }
        public Cells Cells { get; }
        public PageSetup PageSetup { get; }

        public string Name
        {
            get => Xl.Name;
            set => Xl.Name = value;
        }

        /// <summary>Zero-based position in the workbook.</summary>
        public int Index => Xl.Position - 1;

        /// <summary>Replaces this sheet's cells (values, formulas, styles, merged cells, column widths, row heights) by those of <paramref name="sourceSheet"/>.</summary>
        public void Copy(Worksheet sourceSheet)
        {
            if (sourceSheet == null) throw new ArgumentNullException(nameof(sourceSheet));
            if (ReferenceEquals(sourceSheet, this)) return;
            // Only cell content, styles, merged cells, column widths and row heights come across
            // here, while Aspose's Worksheet.Copy copies the whole sheet, including shapes such as
            // pictures and charts.
            Xl.Clear();
            var used = sourceSheet.Xl.RangeUsed(XLCellsUsedOptions.All);
            if (used != null)
            {
                used.CopyTo(Xl.Cell(used.RangeAddress.FirstAddress.RowNumber, used.RangeAddress.FirstAddress.ColumnNumber));
                foreach (var col in sourceSheet.Xl.ColumnsUsed())
                    Xl.Column(col.ColumnNumber()).Width = col.Width;
                foreach (var row in sourceSheet.Xl.RowsUsed())
                    Xl.Row(row.RowNumber()).Height = row.Height;
            }
        }

        public override string ToString() => "Aspose.Cells.Worksheet [ " + Name + " ]";
    }

    /// <summary>Page setup of a sheet: headers and footers (section 0 left, 1 centre, 2 right).</summary>
    public partial class PageSetup
    {
        readonly IXLWorksheet _sheet;
        internal PageSetup(IXLWorksheet sheet) { _sheet = sheet; }

        static IXLHFItem Section(IXLHeaderFooter hf, int section)
        {
            switch (section)
            {
                case 0: return hf.Left;
                case 1: return hf.Center;
                case 2: return hf.Right;
                default: throw new ArgumentOutOfRangeException(nameof(section), "Section must be 0 (left), 1 (centre) or 2 (right).");
            }
        }

        static void Set(IXLHeaderFooter hf, int section, string text)
        {
            var item = Section(hf, section);
            item.Clear(XLHFOccurrence.AllPages);
            if (!string.IsNullOrEmpty(text)) item.AddText(text, XLHFOccurrence.AllPages);
        }

        public void SetHeader(int section, string headerScript) => Set(_sheet.PageSetup.Header, section, headerScript);
        public void SetFooter(int section, string footerScript) => Set(_sheet.PageSetup.Footer, section, footerScript);
        public string GetHeader(int section) => Section(_sheet.PageSetup.Header, section).GetText(XLHFOccurrence.OddPages);
        public string GetFooter(int section) => Section(_sheet.PageSetup.Footer, section).GetText(XLHFOccurrence.OddPages);
    }
}
