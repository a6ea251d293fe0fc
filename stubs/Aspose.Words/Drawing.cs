// Stand-in for Aspose.Words.Drawing (Shape, ShapeType, ImageData, TextBox, TextPath, Fill, Stroke and the
// position enums): in-memory shapes written by DocxIO as DrawingML pictures or VML text boxes/watermarks.
using System;
using System.Drawing;
using System.IO;

namespace Aspose.Words.Drawing
{
    public enum ShapeType { Image = 75, Rectangle = 1, TextBox = 202, TextPlainText = 136, Line = 20, NonPrimitive = 0 }
    public enum RelativeHorizontalPosition { Margin = 0, Page = 1, Column = 2, Default = 2, Character = 3, LeftMargin = 4, RightMargin = 5, InsideMargin = 6, OutsideMargin = 7 }
    public enum RelativeVerticalPosition { Margin = 0, Page = 1, Paragraph = 2, Default = 2, Line = 3, TopMargin = 4, BottomMargin = 5, InsideMargin = 6, OutsideMargin = 7 }
    public enum WrapType { None = 3, Inline = 0, TopBottom = 1, Square = 2, Tight = 4, Through = 5 }
    public enum HorizontalAlignment { None = 0, Default = 0, Left = 1, Center = 2, Right = 3, Inside = 4, Outside = 5 }
    public enum VerticalAlignment { None = -1, Inline = -1, Default = 0, Top = 1, Center = 2, Bottom = 3, Inside = 4, Outside = 5 }

    public partial class Shape : CompositeNode
    {
        public Shape(DocumentBase doc, ShapeType shapeType) : base(doc)
        {
            ShapeType = shapeType; ImageData = new ImageData(); TextBox = new TextBox(); TextPath = new TextPath(); Fill = new Fill(); Stroke = new Stroke();
        }
        public override NodeType NodeType => NodeType.Shape;
        public ShapeType ShapeType { get; }
        internal string RawXml;            // shapes read from docx are written back as read
        internal bool HasTextBoxContent;   // RawXml holds w:txbxContent, regenerated from the children
        public string Name { get; set; } = string.Empty;
        public string AlternativeText { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Rotation { get; set; }
        public bool BehindText { get; set; }
        public int ZOrder { get; set; }
        public WrapType WrapType { get; set; } = WrapType.Inline;
        public RelativeHorizontalPosition RelativeHorizontalPosition { get; set; } = RelativeHorizontalPosition.Column;
        public RelativeVerticalPosition RelativeVerticalPosition { get; set; } = RelativeVerticalPosition.Paragraph;
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public bool IsInline => WrapType == WrapType.Inline;
        public bool HasImage => ImageData.HasImage;
        public ImageData ImageData { get; private set; }
        public TextBox TextBox { get; private set; }
        public TextPath TextPath { get; private set; }
        public Fill Fill { get; private set; }
        public Stroke Stroke { get; private set; }
        public bool Filled { get => Fill.Visible; set => Fill.Visible = value; }
        /// <summary>
        /// Giving a fill color also turns the fill on, so a shape set to Filled = false becomes
        /// filled again once FillColor is assigned.
        /// </summary>
        public Color FillColor { get => Fill.Color; set { Fill.Color = value; Fill.Visible = true; } }
        public Color StrokeColor { get => Stroke.Color; set => Stroke.Color = value; }
        public bool Stroked { get => Stroke.On; set => Stroke.On = value; }
        public Paragraph FirstParagraph => (Paragraph)GetChild(NodeType.Paragraph, 0, false);
        public Paragraph LastParagraph => (Paragraph)GetChild(NodeType.Paragraph, -1, false);
        public Paragraph ParentParagraph => ParentNode as Paragraph;
        public override string GetText() => base.GetText();
        internal override void CloneState(Node source)
        {
            var s = (Shape)source;
            // The part objects are shallow copies, so each clone gets its own ImageData, Fill,
            // TextBox, TextPath and Stroke. The ImageData.Bytes and Fill.ImageBytes arrays stay
            // shared with the source, though: writing into such an array affects both shapes,
            // while assigning a new array affects only one.
            ImageData = s.ImageData.Clone(); TextBox = (TextBox)s.TextBox.MemberwiseCloneInternal(); TextPath = (TextPath)s.TextPath.MemberwiseCloneInternal();
            Fill = s.Fill.Clone(); Stroke = (Stroke)s.Stroke.MemberwiseCloneInternal();
        }
    }

    public abstract partial class ShapePart { internal object MemberwiseCloneInternal() => MemberwiseClone(); }

    public partial class ImageData : ShapePart
    {
        internal byte[] Bytes;
        public byte[] ImageBytes { get => Bytes; set => Bytes = value; }
        public bool HasImage => Bytes != null && Bytes.Length > 0;
        public void SetImage(Stream stream) { var ms = new MemoryStream(); stream.CopyTo(ms); Bytes = ms.ToArray(); }
        public void SetImage(string fileName) => Bytes = File.ReadAllBytes(fileName);
        /// <summary>
        /// An image handed over as a System.Drawing image is always stored re-encoded as PNG,
        /// whatever format it was loaded from.
        /// </summary>
        public void SetImage(Image image) { var ms = new MemoryStream(); image.Save(ms, System.Drawing.Imaging.ImageFormat.Png); Bytes = ms.ToArray(); }
        public void Save(Stream stream) { if (Bytes != null) stream.Write(Bytes, 0, Bytes.Length); }
        public void Save(string fileName) { if (Bytes != null) File.WriteAllBytes(fileName, Bytes); }
        public Image ToImage() => Bytes == null ? null : Image.FromStream(new MemoryStream(Bytes));
        internal ImageData Clone() => (ImageData)MemberwiseClone();
    }

    public partial class TextBox : ShapePart
    {
        public bool FitShapeToText { get; set; }
        public double InternalMarginBottom { get; set; } = 3.6;
        public double InternalMarginTop { get; set; } = 3.6;
        public double InternalMarginLeft { get; set; } = 7.2;
        public double InternalMarginRight { get; set; } = 7.2;
    }

    public partial class TextPath : ShapePart
    {
        public string Text { get; set; } = string.Empty;
        public string FontFamily { get; set; } = "Arial";
        public double Size { get; set; } = 36;
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool On { get; set; } = true;
    }

    public partial class Fill : ShapePart
    {
        public bool Visible { get; set; } = true;
        public Color Color { get; set; } = Color.White;
        public double Opacity { get; set; } = 1.0;
        public bool RotateWithObject { get; set; }
        internal byte[] ImageBytes;
        public void SetImage(Stream stream) { var ms = new MemoryStream(); stream.CopyTo(ms); ImageBytes = ms.ToArray(); }
        public void SetImage(string fileName) => ImageBytes = File.ReadAllBytes(fileName);
        internal Fill Clone() => (Fill)MemberwiseClone();
    }

    public partial class Stroke : ShapePart
    {
        public bool On { get; set; } = true;
        public Color Color { get; set; } = Color.Black;
        public double Weight { get; set; } = 0.75;
    }
}
