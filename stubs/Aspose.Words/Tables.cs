// Stand-in for Aspose.Words.Tables (Table, Row, Cell, RowFormat, CellFormat, TableStyle): in-memory
// model, read from / written to w:tbl by DocxIO (DocumentFormat.OpenXml).
using System.Linq;

namespace Aspose.Words.Tables
{
    public enum HeightRule { AtLeast, Exactly, Auto }
    public enum CellMerge { None, First, Previous }
    public enum AutoFitBehavior { AutoFitToContents, AutoFitToWindow, FixedColumnWidths }

    public partial class Table : CompositeNode
    {
        public Table(DocumentBase doc) : base(doc) { }
        public override NodeType NodeType => NodeType.Table;
        internal DocumentFormat.OpenXml.Wordprocessing.TableProperties RawProperties;
        internal DocumentFormat.OpenXml.Wordprocessing.TableGrid RawGrid;
        internal Style StyleRef;
        public RowCollection Rows => new RowCollection(this);
        public Row FirstRow => (Row)Children.FirstOrDefault(c => c is Row);
        public Row LastRow => (Row)Children.LastOrDefault(c => c is Row);
        public string Title { get; set; }
        public string Description { get; set; }
        public Style Style { get => StyleRef; set => StyleRef = value; }
        public string StyleName { get => StyleRef?.Name ?? string.Empty; set => StyleRef = Document?.Styles[value]; }
        public StyleIdentifier StyleIdentifier { get => StyleRef?.StyleIdentifier ?? StyleIdentifier.TableNormal; set => StyleRef = Document?.Styles[value]; }
        public bool AllowAutoFit { get; set; } = true;
        /// <summary>
        /// Does nothing in this stub, so column and cell widths stay as they are. Aspose.Words
        /// resizes the table for the given behavior.
        /// </summary>
        public void AutoFit(AutoFitBehavior behavior) { }
        /// <summary>Makes sure the table has at least one row with one cell holding a paragraph.</summary>
        public void EnsureMinimum()
        {
            if (FirstRow == null) AppendChild(new Row(Document));
            var r = FirstRow;
            if (r.FirstCell == null) r.AppendChild(new Cell(Document));
            r.FirstCell.EnsureMinimum();
        }
        public void SetBorders(LineStyle lineStyle, double lineWidth, System.Drawing.Color color) { BorderStyle = lineStyle; BorderWidth = lineWidth; BorderColor = color; }
        internal LineStyle? BorderStyle; internal double BorderWidth; internal System.Drawing.Color BorderColor;
        internal override void CloneState(Node source)
        {
            var t = (Table)source;
            RawProperties = (DocumentFormat.OpenXml.Wordprocessing.TableProperties)t.RawProperties?.CloneNode(true);
            RawGrid = (DocumentFormat.OpenXml.Wordprocessing.TableGrid)t.RawGrid?.CloneNode(true);
        }
    }

    public partial class Row : CompositeNode
    {
        public Row(DocumentBase doc) : base(doc) { RowFormat = new RowFormat(); }
        public override NodeType NodeType => NodeType.Row;
        internal DocumentFormat.OpenXml.Wordprocessing.TableRowProperties RawProperties;
        public CellCollection Cells => new CellCollection(this);
        public Cell FirstCell => (Cell)Children.FirstOrDefault(c => c is Cell);
        public Cell LastCell => (Cell)Children.LastOrDefault(c => c is Cell);
        public Table ParentTable => ParentNode as Table;
        public bool IsFirstRow => ParentTable?.FirstRow == this;
        public bool IsLastRow => ParentTable?.LastRow == this;
        public RowFormat RowFormat { get; private set; }
        public override string GetText() => base.GetText() + ControlChar.Cell;
        public void EnsureMinimum() { if (FirstCell == null) AppendChild(new Cell(Document)); FirstCell.EnsureMinimum(); }
        internal override void CloneState(Node source)
        {
            var r = (Row)source; RowFormat = r.RowFormat.Clone();
            RawProperties = (DocumentFormat.OpenXml.Wordprocessing.TableRowProperties)r.RawProperties?.CloneNode(true);
        }
    }

    public partial class RowFormat
    {
        public bool AllowBreakAcrossPages { get; set; } = true;
        public bool HeadingFormat { get; set; }
        public double Height { get; set; }
        public HeightRule HeightRule { get; set; } = HeightRule.Auto;
        internal RowFormat Clone() => (RowFormat)MemberwiseClone();
    }

    public partial class Cell : Story
    {
        public Cell(DocumentBase doc) : base(doc) { CellFormat = new CellFormat(); }
        public override NodeType NodeType => NodeType.Cell;
        internal DocumentFormat.OpenXml.Wordprocessing.TableCellProperties RawProperties;
        public Row ParentRow => ParentNode as Row;
        public bool IsFirstCell => ParentRow?.FirstCell == this;
        public bool IsLastCell => ParentRow?.LastCell == this;
        public CellFormat CellFormat { get; private set; }
        public void EnsureMinimum() { if (FirstParagraph == null) AppendChild(new Paragraph(Document)); }
        internal override void CloneState(Node source)
        {
            var c = (Cell)source; CellFormat = c.CellFormat.Clone();
            RawProperties = (DocumentFormat.OpenXml.Wordprocessing.TableCellProperties)c.RawProperties?.CloneNode(true);
        }
    }

    public partial class CellFormat
    {
        public double Width { get; set; }
        public CellMerge HorizontalMerge { get; set; }
        public CellMerge VerticalMerge { get; set; }
        public System.Drawing.Color BackgroundColor { get; set; } = System.Drawing.Color.Empty;
        internal CellFormat Clone() => (CellFormat)MemberwiseClone();
    }
}
