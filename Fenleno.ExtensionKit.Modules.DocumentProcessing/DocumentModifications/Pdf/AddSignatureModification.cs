/*
 * Adds signature overlays to a local PDF and overwrites that file. Modify asks the factory to
 * build overlays for the object's ID from the signature configuration, then has the factory write
 * them into the file. It logs the result and returns the factory's overlays to it for disposal,
 * whether or not the write succeeded. It returns null when any input is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using NLog;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Signature;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf
{
    /// <summary>
    /// O is the overlay type the factory produces and writes into the PDF.
    /// </summary>
    public class AddSignatureModification<D, P, O> : BasePdfModification
        where D : class
        where P : class
        where O : PdfOverlay
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        public IEnumerable<SignatureConfig> SignatureConfig { get; set; }

        private readonly PdfSignatureFactory<D, P, O> _signatureFactory;

        public AddSignatureModification(PdfSignatureFactory<D, P, O> factory, IEnumerable<SignatureConfig> signatureConfig, Configuration config) : base(config)
        {
            SignatureConfig = signatureConfig;
            _signatureFactory = factory;
        }

        protected override string Modify(
            Vault vault,
            ObjVer obj,
            ObjectFile objFile,
            string file,
            out ObjectFile[] createdFiles)
        {
            createdFiles = new ObjectFile[0];
            // Missing input ends the step quietly with null rather than raising an error.
            if (obj == null || vault == null || objFile == null || string.IsNullOrWhiteSpace(file))
                return null;

            // Declared outside the try so the finally block can pass it to Dispose.
            List<O> signatures = null;
            try
            {
                signatures = _signatureFactory?.CreateSignatures(obj.ObjID, vault, SignatureConfig)?.ToList();

                // A null result becomes an empty list, so CreateFile always receives a list.
                if (signatures == null)
                    signatures = new List<O>();

                // Source and target are the same path, so the PDF is overwritten in place.
                _signatureFactory?.CreateFile(file, file, signatures);
                _log.Trace("Added signatures to file {Filename} on object {Obj}, version {ObjVer}.", file, obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }
            catch (Exception e)
            {
                // The wrapper adds the file and object version, and the original error stays as
                // the inner exception.
                throw new Exception($"Error adding signatures to file {file} on object {obj.TryGetObjVerString()}.", e);
            }
            finally
            {
                _signatureFactory?.Dispose(signatures);
            }

            // The same path is returned because the output replaced the input file.
            return file;
        }
    }
}
