/*
 * Adds signatures to a Word file as one document modification. The signature factory builds
 * signature objects from the vault object and the configured signatures, then writes them into the
 * file. The file is rewritten in place and its path is returned to the caller.
 */
using MFiles.VAF.Extensions;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Signature;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx
{
    public class AddSignatureModification<D, O> : BaseModification
        where D : class
        where O : AsposeWordOverlay
    {
        public IEnumerable<SignatureConfig> SignaturesConfig { get; set; }
        private readonly WordSignatureFactory<D, O> factory;
        static readonly Logger Trace = LogManager.GetCurrentClassLogger();

        public AddSignatureModification(WordSignatureFactory<D, O> factory,
            IEnumerable<SignatureConfig> signaturesConfig, Config.Configuration config)
            : base(config)
        {
            this.SignaturesConfig = signaturesConfig;
            this.factory = factory;
        }

        protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file, 
            out ObjectFile[] createdFiles)
        {
            createdFiles = new ObjectFile[] { };

            // A missing vault, object, file metadata or path yields null instead of an exception,
            // and no files are reported as created.
            if (obj == null || vault == null || objFile == null || string.IsNullOrWhiteSpace(file))
                return null;

            try
            {
                var signatures = factory.CreateSignatures(obj.ObjID, vault, SignaturesConfig);

                // The same path is passed as both source and target, so the working file is
                // overwritten with the signed copy.
                factory.CreateFile(file, file, signatures);

                Trace.Trace("Added signatures to file {Filename} on object {Obj}, version {ObjVer}.",
                    file, obj.TryGetObjIDString(), obj.TryGetObjVerString());

                return file;
            }
            catch (Exception ex)
            {
                // Any failure from the factory is wrapped with the file name and object version,
                // keeping the original error as the inner exception.
                throw new Exception($"Error adding signatures to file {file} on object {obj.TryGetObjVerString()}.", ex);
            }
        }
    }
}
