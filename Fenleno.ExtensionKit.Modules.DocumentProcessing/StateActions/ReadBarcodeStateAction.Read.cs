using System.IO;
using System.Linq;
using Aspose.BarCode.BarCodeRecognition;
using Aspose.Pdf.Devices;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    /// <summary>
    /// The reading half of ReadBarcodeStateAction (a partial class): the two readers that GetBarcodeValue
    /// calls. A page is rendered
    /// to an image and the barcode of the configured symbology is decoded from it.
    /// </summary>
    public partial class ReadBarcodeStateAction
    {
        private const int BarcodeRenderDpi = 300;

        /// <summary>
        /// Word files are laid out to PDF first, then read like a PDF.
        /// </summary>
        public PropertyValue ReadWordBarcodeValue(MFiles.VAF.Common.ObjVerEx obj, ReadBarcodeConfig config, string file)
        {
            var pdf = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ".barcode.pdf");
            try
            {
                new Aspose.Words.Document(file).Save(pdf, Aspose.Words.SaveFormat.Pdf);
                return ReadPdfBarcodeValue(obj, config, pdf);
            }
            finally
            {
                if (File.Exists(pdf)) File.Delete(pdf);
            }
        }

        /// <summary>
        /// Reads the barcode from the page that FromPages names (the first page) and stores its text
        /// in the configured property. A page without a barcode of that symbology throws.
        /// </summary>
        public PropertyValue ReadPdfBarcodeValue(MFiles.VAF.Common.ObjVerEx obj, ReadBarcodeConfig config, string file)
        {
            using (var document = new Aspose.Pdf.Document(file))
            {
                if (document.Pages.Count == 0)
                    throw new ReadBarcodeException($"File {Path.GetFileName(file)} has no pages.");

                // PageFilterExt has only First.
                var page = document.Pages[1];
                using (var image = new MemoryStream())
                {
                    new PngDevice(new Resolution(BarcodeRenderDpi)).Process(page, image);
                    using (var reader = new BarCodeReader(image, GetDecodeType(config.SimbologyType)))
                    {
                        var value = reader.ReadBarCodes().FirstOrDefault()?.CodeText;
                        if (value == null)
                            throw new ReadBarcodeException($"No {config.SimbologyType} barcode found on page 1 of {Path.GetFileName(file)}.");
                        return CreatePropertyValue(obj, value, config.Property);
                    }
                }
            }
        }

        private static DecodeType GetDecodeType(SimbologyType simbologyType)
        {
            switch (simbologyType)
            {
                case SimbologyType.QR:
                    return DecodeType.QR;
                default:
                    throw new ReadBarcodeException($"Unsupported simbology type {simbologyType}.");
            }
        }
    }
}
