/*
 * Adds barcodes to a Word document. Modify asks the factory to build barcodes for the object's ID
 * from the configured BarcodeConfig entries, then asks it to write them into the file, passing the
 * same path as both source and target. Missing inputs return null without touching the file, and
 * any failure is rethrown as a BarcodeException.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Barcode;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx
{
    public class AddBarcodeModification<D, O> : BaseModification
        where D : class
        where O : AsposeWordOverlay
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly WordBarcodeFactory<D, O> _factory;
        private IEnumerable<BarcodeConfig> _barcodeConfig;

        public IEnumerable<BarcodeConfig> BarcodeConfig
        {
            get => _barcodeConfig;
            set => _barcodeConfig = value;
        }


        public AddBarcodeModification(WordBarcodeFactory<D, O> factory, IEnumerable<BarcodeConfig> barcodeConfig, Configuration config)
			: base(config)
		{
            BarcodeConfig = barcodeConfig;
            _factory = factory;
		}

        /// <summary>
        /// Returns the path it was given. createdObjectFiles is always empty because this
        /// modification produces no extra object files.
        /// </summary>
        protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdObjectFiles)
        {
            // unused
            createdObjectFiles = Array.Empty<ObjectFile>();

            // A null vault, object or object file, or a blank path, returns null instead of
            // throwing, and the factory is never called.
            if (obj == null || vault == null || objFile == null || string.IsNullOrWhiteSpace(file))
                return null;

            try
            {
                var barcodes = _factory.CreateBarcodes(obj.ObjID, vault, BarcodeConfig);

                // The same path is passed as input and output, so the barcoded result is written
                // back under the original file name.
                _factory.CreateFile(file, file, barcodes);
                Log.Trace("Added barcodes to file {Filename} on object {Obj}, version {ObjVer}.", file, obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }
            catch (Exception ex)
            {
                // Any exception from either factory call or from the trace is wrapped together
                // with the file and object version. obj cannot be null here because of the guard
                // above.
                throw new BarcodeException("Error adding barcodes to file " + file + " on object " + obj.TryGetObjVerString() + ".", ex);
            }
            return file;
        }
    }
}
