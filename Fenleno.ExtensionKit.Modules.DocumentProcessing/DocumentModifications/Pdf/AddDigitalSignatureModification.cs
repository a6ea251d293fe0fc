/*
 * Signs a PDF stream for one M-Files object version as a document modification step. Modify passes
 * the single configured signature setup to the injected factory. The factory builds the signature
 * objects for the object and applies them to the stream, and the same stream is returned. Any
 * failure in those calls is rethrown as a DigitalSignatureException naming the file and object
 * version.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.IO;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.DigitalSignature;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf
{
    /// <summary>
    /// Pdf add digital signature modification class.
    /// </summary>
    public class AddDigitalSignatureModification<O> : BasePdfModification where O : PdfOverlay
    {
        /// <summary>
        /// Turns configuration into signature objects and applies them; set once in the constructor
        /// and used by every Modify call.
        /// </summary>
        private readonly PdfDigitalSignatureFactory<O> _factory;

        /// <summary>
        /// Digital signature configuration.
        /// </summary>
        public DigitalSignatureConfig DigitalSignatureConfig { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="AddDigitalSignatureModification{O}"/> class.
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="digitalSignatureConfig"></param>
        /// <param name="config"></param>
        public AddDigitalSignatureModification(PdfDigitalSignatureFactory<O> factory, DigitalSignatureConfig digitalSignatureConfig, Configuration config) : base(config)
        {
            _factory = factory;
            DigitalSignatureConfig = digitalSignatureConfig;
        }

        /// <inheritdoc />
        protected override Stream Modify(Vault vault, ObjVer obj, ObjectFile objFile, Stream file, out ObjectFile[] createdObjectFiles, ModifiedDocumentInfo docInfo)
        {
            // Set before the null check, so callers get an empty array rather than null even on an
            // early return; this step creates no extra files.
            createdObjectFiles = new ObjectFile[0];
            // If any input is missing, the method returns null instead of a stream and nothing is
            // signed.
            if (obj == null || vault == null || objFile == null || file == null)
                return null;

            try
            {
                // The one configured entry is wrapped in a one-element array because the factory
                // takes a list of configurations.
                var digitalSignatures = _factory.CreateDigitalSignatures(obj.ObjID, vault, new DigitalSignatureConfig[] { DigitalSignatureConfig });
                // The same stream is passed as both source and destination, and that stream is
                // what this method returns.
                _factory.CreateFile(file, file, digitalSignatures, docInfo);
                Log.Debug("Added digital signatures to file {Filename} on object {Obj}, version {ObjVer}.", docInfo.Filename, obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }
            catch (Exception ex)
            {
                // Wraps every failure, including one from logging, and keeps the original error as
                // the inner exception.
                throw new DigitalSignatureException("Error adding digital signatures to file " + docInfo.Filename + " on object " + obj.TryGetObjVerString() + ".", ex);
            }
            return file;
        }
    }
}
