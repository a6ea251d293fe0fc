// Stand-in for Aspose.BarCode's barcode recognition (BarCodeReader, DecodeType), called by the document
// processing module (Fenleno.ExtensionKit.Modules.DocumentProcessing StateActions/ReadBarcodeStateAction.Read.cs): the symbols in an image are decoded by
// ZXing.Net 0.16 (BarcodeReader on a System.Drawing bitmap).
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ZXing;
using ZXing.Common;

namespace Aspose.BarCode.BarCodeRecognition
{
    /// <summary>A symbology to look for while reading.</summary>
    public sealed partial class DecodeType
    {
        internal BarcodeFormat Format { get; }
        public string TypeName { get; }

        private DecodeType(string name, BarcodeFormat format) { TypeName = name; Format = format; }

        public static readonly DecodeType QR = new DecodeType("QR", BarcodeFormat.QR_CODE);

        public override string ToString() => TypeName;
    }

    /// <summary>One recognised barcode.</summary>
    public sealed partial class BarCodeResult
    {
        public string CodeText { get; internal set; }
        public string CodeTypeName { get; internal set; }
    }

    /// <summary>Reads the barcodes of the given symbologies from an image stream.</summary>
    public sealed partial class BarCodeReader : System.IDisposable
    {
        private readonly byte[] _image;
        private readonly DecodeType[] _types;

        public BarCodeReader(Stream image, params DecodeType[] decodeTypes)
        {
            if (image.CanSeek) image.Position = 0;
            using (var ms = new MemoryStream()) { image.CopyTo(ms); _image = ms.ToArray(); }
            _types = decodeTypes ?? new DecodeType[0];
        }

        public BarCodeResult[] ReadBarCodes()
        {
            using (var ms = new MemoryStream(_image))
            using (var bitmap = new Bitmap(ms))
            {
                var reader = new BarcodeReader
                {
                    AutoRotate = true,
                    Options = new DecodingOptions { TryHarder = true, PossibleFormats = _types.Select(t => t.Format).ToList() }
                };
                var results = reader.DecodeMultiple(bitmap) ?? new Result[0];
                return results.Select(r => new BarCodeResult
                {
                    CodeText = r.Text,
                    CodeTypeName = _types.FirstOrDefault(t => t.Format == r.BarcodeFormat)?.TypeName ?? r.BarcodeFormat.ToString()
                }).ToArray();
            }
        }

        public void Dispose() { }
    }
}
