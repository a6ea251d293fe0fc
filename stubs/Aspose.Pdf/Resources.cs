// Stand-in for Aspose.Pdf page resources (images) and content operators (Aspose.Pdf.Operators).
// Operators added to a page's Contents are carried out with PDFsharp: the "q, cm, Do, Q" sequence
// the parts use draws the named image scaled/translated by the matrix (rotation/skew not supported).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Aspose.Pdf.Internal;
using Aspose.Pdf.Operators;
using XImg = PdfSharp.Drawing.XImage;

namespace Aspose.Pdf
{
    public sealed partial class Resources
    {
        internal Resources(Page page) { Images = new XImageCollection(page); }
        public XImageCollection Images { get; }
    }

    /// <summary>An image held by the page, referred to by Name in a Do operator.</summary>
    public sealed partial class XImage
    {
        internal byte[] Data;
        internal XImage(string name, byte[] data)
        {
            Name = name;
            Data = data;
            using (var bmp = System.Drawing.Image.FromStream(new MemoryStream(data)))
            {
                Width = bmp.Width;
                Height = bmp.Height;
            }
        }

        public string Name { get; }
        /// <summary>Width in pixels.</summary>
        public int Width { get; }
        /// <summary>Height in pixels.</summary>
        public int Height { get; }

        internal XImg ToPdfSharp() => XImg.FromStream(new MemoryStream(Data));
    }

    public sealed partial class XImageCollection : IEnumerable<XImage>
    {
        private readonly Page _page;
        private readonly List<XImage> _items = new List<XImage>();
        private static int _counter;
        internal XImageCollection(Page page) { _page = page; }

        public int Count => _items.Count;

        /// <summary>1-based, like the other Aspose.Pdf collections.</summary>
        public XImage this[int index] => _items[index - 1];

        public void Add(Stream image)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            if (image.CanSeek) image.Position = 0;
            var ms = new MemoryStream();
            image.CopyTo(ms);
            if (image.CanSeek) image.Position = 0;
            _items.Add(new XImage("Im" + System.Threading.Interlocked.Increment(ref _counter), ms.ToArray()));
        }

        internal XImage Find(string name) => _items.Find(i => i.Name == name);

        public IEnumerator<XImage> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed partial class OperatorCollection : IEnumerable<Operator>
    {
        private readonly Page _page;
        private readonly List<Operator> _added = new List<Operator>();
        private readonly Stack<Matrix> _state = new Stack<Matrix>();
        private Matrix _current;

        internal OperatorCollection(Page page) { _page = page; }

        public int Count => _added.Count;

        public void Add(Operator op)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
            _added.Add(op);
            switch (op)
            {
                case GSave _:
                    _state.Push(_current);
                    break;
                case GRestore _:
                    _current = _state.Count > 0 ? _state.Pop() : null;
                    break;
                case ConcatenateMatrix cm:
                    // Each cm here replaces the matrix used by the next Do instead of being
                    // multiplied onto the current one, as the cm operator does in PDF and in
                    // Aspose.Pdf, so nested cm operators keep only the last.
                    _current = cm.Matrix;
                    break;
                case Do d:
                    var img = _page.Resources.Images.Find(d.Name)
                              ?? throw new InvalidOperationException($"Image resource {d.Name} is not on this page.");
                    // With no cm, the image is drawn at its pixel size in points here; in PDF, and
                    // so in Aspose.Pdf, a Do draws the image into a one-unit square of the current
                    // matrix.
                    var m = _current ?? new Matrix(new double[] { img.Width, 0, 0, img.Height, 0, 0 });
                    double h = PageDrawing.Height(_page.PdfPage);
                    PageDrawing.Draw(_page.PdfPage, gfx =>
                    {
                        var x = img.ToPdfSharp();
                        gfx.DrawImage(x, m.E, h - m.F - m.D, m.A, m.D);
                    }, false);
                    _page.Document.Touch();
                    break;
            }
        }

        public IEnumerator<Operator> GetEnumerator() => _added.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Pdf.Operators
{
    public abstract partial class Operator { }

    /// <summary>q: saves the graphics state.</summary>
    public sealed partial class GSave : Operator { }

    /// <summary>Q: restores the graphics state.</summary>
    public sealed partial class GRestore : Operator { }

    /// <summary>cm: sets the transformation used by the following Do.</summary>
    public sealed partial class ConcatenateMatrix : Operator
    {
        public ConcatenateMatrix(Matrix matrix) { Matrix = matrix; }
        public Matrix Matrix { get; }
    }

    /// <summary>Do: draws the named image resource.</summary>
    public sealed partial class Do : Operator
    {
        public Do(string name) { Name = name; }
        public string Name { get; }
    }
}
