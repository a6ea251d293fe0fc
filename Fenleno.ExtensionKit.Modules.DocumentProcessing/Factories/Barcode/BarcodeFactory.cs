/*
 * Builds barcode overlays for an M-Files object from a list of configurations. CreateBarcodes
 * loads the object's latest version and, for each configuration, expands placeholders in the
 * barcode text, renders it to an image stream with Aspose and passes that stream to one of two
 * abstract CreateBarcodeImage overloads chosen by the placement mode. Subclasses decide how an
 * overlay is built and how CreateFile writes overlays into a destination file. Dispose releases a
 * set of overlays.
 */
using Aspose.BarCode.Generation;
using MFilesAPI;
using MFiles.VAF.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Barcode
{
    public abstract class BarcodeFactory<O> : IBarcodeFactory<O> where O : Overlay
    {
        private static readonly Logger _Log = LogManager.GetCurrentClassLogger();
        public abstract void CreateFile(string sourceFile, string destFile, IEnumerable<O> overlays);

        public abstract O CreateBarcodeImage(Stream image, double width, double height, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter);

        public abstract O CreateBarcodeImage(Stream image, double width, double height, string placeholder);

        /// <summary>
        /// A null collection and null entries are both skipped, so a partly filled or filtered list
        /// can be passed safely.
        /// </summary>
        public void Dispose(IEnumerable<O> overlays)
        {
            if (overlays == null)
                return;
            
            foreach(var item in overlays)
            {
                if (item == null)
                    continue;

                item.Dispose();
            }
        }

        public IEnumerable<O> CreateBarcodes(ObjID obj, Vault vault, IEnumerable<BarcodeConfig> configs)
        {
            var objVer = vault.ObjectOperations.GetLatestObjVer(obj, true, false);
            var objVerEx = new ObjVerEx(vault, objVer);
            var barcodes = new List<O>();
            // A null configuration list is treated as empty, which gives an empty result.
            foreach(var config in (configs ?? new BarcodeConfig[0]))
            {
                try
                {
                    // Failures are caught per configuration and logged as warnings, so one bad
                    // configuration does not stop the rest and the result can be shorter than the
                    // input.
                    var barcode = CreateBarcodeImage(objVerEx, config);
                    // Placements other than Location and Placeholder return default(O), and those
                    // entries are dropped here.
                    if (barcode != null)
                        barcodes.Add(barcode);
                }
                catch(Exception e)
                {
                    _Log.Warn(e, "Failed creating barcode for object {ObjVerEx}.", objVerEx);
                }
            }

            return barcodes;
        }

        private O CreateBarcodeImage(ObjVerEx obj, BarcodeConfig c)
        {
            // The text is expanded against the object version before encoding, and the image is
            // rendered before the placement is checked.
            var image = GenerateBarcode(obj.ExpandPlaceholderText(c.BarcodeText, true), c);

            switch(c.Placement)
            {
                case SignaturePlacement.Location:
                    return CreateBarcodeImage(image, c.Width, c.Height, c.Location.Anchor, c.Location.Offset.X, c.Location.Offset.Y, c.OnPages);
                case SignaturePlacement.Placeholder:
                    return CreateBarcodeImage(image, c.Width, c.Height, c.Placeholder);
                default:
                    return default(O);
            }
        }

        public static Stream GenerateBarcode(string text, BarcodeConfig c)
        {
            // The configured symbology name must match a BaseEncodeType name. If it does not, null
            // is returned and the placement overload receives a null stream.
            if (BaseEncodeType.TryParse(c.SimbologyType.ToString(), out BaseEncodeType simbologyType))
            {
                var generator = new BarcodeGenerator(simbologyType, text);
                generator.Parameters.ImageHeight.Point = c.Height;
                generator.Parameters.ImageWidth.Point = c.Width;
                generator.Parameters.Barcode.XDimension.Point = c.XDimension;
                generator.Parameters.Barcode.CodeTextParameters.Alignment = c.CodeTextAlignment;
                generator.Parameters.Barcode.CodeTextParameters.Location = c.CodeTextLocation;

                // The font size is applied only in manual mode. Otherwise the generator's own font
                // handling is kept.
                if (c.FontMode == FontMode.Manual)
                {
                    generator.Parameters.Barcode.CodeTextParameters.FontMode = FontMode.Manual;
                    generator.Parameters.Barcode.CodeTextParameters.Font.Size.Point = c.Size;
                }

                // Border colour, width and dash style are applied only when a border is requested.
                if (c.DrawBorder)
                {
                    generator.Parameters.Border.Visible = c.DrawBorder;
                    generator.Parameters.Border.Color = c.BorderConfig.ColorRGBA;
                    generator.Parameters.Border.Width.Point = c.BorderConfig.BorderWidth;
                    generator.Parameters.Border.DashStyle = c.BorderConfig.BorderStyle;
                }

                var barcodeImage = new MemoryStream();
                generator.Save(barcodeImage, c.BarCodeImageFormat);
                // The stream is rewound after saving so that readers start at the first byte of
                // the image.
                barcodeImage.Position = 0;

                return barcodeImage;
            }
            return null;
        }
    }
}
