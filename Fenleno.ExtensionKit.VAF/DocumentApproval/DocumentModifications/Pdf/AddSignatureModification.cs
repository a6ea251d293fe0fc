/*
 * Adds signature overlays to a PDF as one PDF modification step. The factory builds an overlay
 * list from the object's ID, the vault and the configured signature rules. It then renders that
 * list into the file, passing the same path as source and target, and returns that path unchanged.
 * The overlays go back to the factory for disposal in the finally block, whether rendering
 * succeeded or threw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Signature;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;
using static Serilog.Log;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Pdf
{
    /// <summary>
    ///     Add signature modification.
    /// </summary>
    public class AddSignatureModification<D, P, O> : BasePdfModification where D: class where P: class where O : PdfOverlay
    {
        #region fields

        /// <summary>
        /// Used for all three steps of Modify: building the overlays, rendering them into the PDF
        /// and disposing them.
        /// </summary>
        private readonly PdfSignatureFactory<D, P, O> _signatureFactory;

        #endregion fields

        #region properties

        /// <summary>
        ///     Signature configuration.
        /// </summary>
        public IEnumerable<SignatureConfig> SignatureConfig { get; set; }

        #endregion properties

        #region constructors

        /// <summary>
        ///     Initialises an instance of class AddSignatureModification.
        /// </summary>
        public AddSignatureModification(
            PdfSignatureFactory<D, P, O> factory,
            IEnumerable<SignatureConfig> signatureConfig,
            Configuration config) : base(config)
        {
            SignatureConfig = signatureConfig;

            _signatureFactory = factory;
        }

        #endregion constructors

        #region methods

        /// <inheritdoc />
        protected override string Modify(
            Vault vault,
            ObjVer obj,
            ObjectFile objFile,
            string file)
        {
            // Declared outside the try so the finally block can reach it; if CreateSignatures
            // throws, it is still null when handed to Dispose.
            List<O> signatures = null;
            try
            {
                // A null result from the factory becomes an empty list, so CreateFile always
                // receives a list.
                signatures = _signatureFactory.CreateSignatures(obj.ObjID, vault, SignatureConfig)?.ToList() ?? new List<O>();

                _signatureFactory.CreateFile(file, file, signatures);
                Verbose("Added signatures to file {Filename} on object {Obj}.",
                file,
                obj.UniqueObjectID());

                return file;
            }
            catch (Exception exception)
            {
                // Wraps any failure from building or rendering with the file path and the object
                // ID, and keeps the original as the inner exception.
                throw new Exception("Error adding signatures to file " + file + " on object " + obj.UniqueObjectID() + ".",
                    exception);
            }
            finally
            {
                _signatureFactory.Dispose(signatures);
            }
        }

        #endregion methods
    }
}
