/*
 * Stamps barcodes onto a PDF in place. The factory builds overlay objects from the object's ID and
 * the barcode settings, writes them into the file using the same path as source and target, and
 * then releases them. Only the path overload of Modify is overridden, so stream callers go through
 * the base class, which writes a temp file and reads it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Barcode;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf
{
    public class AddBarcodeModification<D, P, O> : BasePdfModification where D : class
                                                                       where P : class
                                                                       where O : PdfOverlay
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private IEnumerable<BarcodeConfig> _barcodeConfig;
        public IEnumerable<BarcodeConfig> BarcodeConfig { get => _barcodeConfig; set => _barcodeConfig = value; }

        private readonly PdfBarcodeFactory<D, P, O> _pdfBarcodeFactory;

        #region OPERATION

        public AddBarcodeModification(PdfBarcodeFactory<D, P, O> factory, IEnumerable<BarcodeConfig> barcodeConfig, Configuration config) : base(config)
        {
            BarcodeConfig = barcodeConfig;
            _pdfBarcodeFactory = factory;
        }

        protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdObjectFiles)
        {
            // No vault files are created, and the out array is set before any return.
            createdObjectFiles = new ObjectFile[0];
            // Missing input yields null, which the base class treats as no output.
            if (obj == null || vault == null || objFile == null || string.IsNullOrWhiteSpace(file)) return null;

            List<O> barcodes = null;
            try
            {
                // Without a factory or without barcodes the list is empty and the file comes back
                // unchanged.
                barcodes = _pdfBarcodeFactory?.CreateBarcodes(obj.ObjID, vault, BarcodeConfig)?.ToList() ?? new List<O>();
                _pdfBarcodeFactory?.CreateFile(file, file, barcodes);
                _logger.Trace("Added barcodes to file {Filename} on object {Obj}, version {ObjVer}.", file, obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a BarcodeException carrying the object version and
                // the original error.
                throw new BarcodeException($"Error adding barcodes to file {file} on object {obj.TryGetObjVerString()}.", ex);
            }
            finally
            {
                // Runs on both success and failure, so the overlays built so far are released.
                _pdfBarcodeFactory?.Dispose(barcodes);
            }

            // Returning the input path tells the caller the result was written over it.
            return file;
        }
        #endregion OPERATION
    }
}
