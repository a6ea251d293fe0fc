/*
 * Turns a list of signature configurations into overlays for the latest version of one vault
 * object. CreateDigitalSignatures resolves that version once. For each config,
 * CreateDigitalSignature fetches the certificate and switches on signature type, and a private
 * helper per type switches on placement to call one of six abstract overloads that a subclass
 * implements. A config that throws is logged and skipped, and one with an unknown type or
 * placement yields default and is dropped, so the result may hold fewer overlays than there are
 * configs. The abstract CreateFile writes a document from such overlays, and Dispose releases
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using NLog;

using MFilesAPI;
using MFiles.VAF.Common;

using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays;

using Fenleno.ExtensionKit.Common.Image;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.DigitalSignature
{
    /// <summary>
    /// O is constrained to Overlay, which supplies the Dispose called on each element by
    /// Dispose(overlays).
    /// </summary>
    public abstract class DigitalSignatureFactory<O> : IDigitalSignatureFactory<O> 
        where O : Overlay
    {
        /// <summary>
        /// An instance logger records per-config failures without stopping the batch.
        /// </summary>
        public readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Subclasses produce destFile from sourceFile and the overlays; this class never calls
        /// this method itself.
        /// </summary>
        public abstract void CreateFile(
            Stream sourceFile,
            Stream destFile,
            IEnumerable<O> overlays,
            ModifiedDocumentInfo docInfo
        );

        /// <summary>
        /// A location overload and a placeholder overload follow for each signature kind, and the
        /// private dispatchers below choose between them from SignaturePlacement.
        /// </summary>
        public abstract O CreateDigitalSignatureText(
            ObjVerEx objVerEx, 
            LocationConfig pageLocation, 
            PageSelector pageSelector, 
            int pageSpecify, 
            Stream digitalCertificate,
            string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata,
            DigitalSignatureText digitalSignatureText
        );

        public abstract O CreateDigitalSignatureText(
            ObjVerEx objVerEx, 
            string placeholder, 
            PageSelector pageSelector, 
            int pageSpecify, 
            Stream digitalCertificate,
            string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata,
            DigitalSignatureText digitalSignatureText
        );

        public abstract O CreateDigitalSignatureHtml(
            ObjVerEx objVerEx, 
            LocationConfig pageLocation, 
            PageSelector pageSelector, 
            int pageSpecify,                         
            Stream digitalCertificate,
            string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata,
            DigitalSignatureHtml digitalSignatureHtml
        );

        public abstract O CreateDigitalSignatureHtml(
            ObjVerEx objVerEx, 
            string placeholder, 
            PageSelector pageSelector, 
            int pageSpecify,
            Stream digitalCertificate,
            string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata,
            DigitalSignatureHtml digitalSignatureHtml
        );

        public abstract O CreateDigitalSignatureImage(
            ObjVerEx objVerEx, 
            LocationConfig pageLocation, 
            PageSelector pageSelector, 
            int pageSpecify,
            Stream digitalCertificate,
            string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata,
            ImageConfig digitalSignatureImage);

        public abstract O CreateDigitalSignatureImage(
            ObjVerEx objVerEx, 
            string placeholder, 
            PageSelector pageSelector, 
            int pageSpecify,
            Stream digitalCertificate,
            string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata,
            ImageConfig digitalSignatureImage
        );

        /// <summary>
        /// Takes the overlays to release rather than disposing the factory. A null collection is a
        /// no-op and null entries are skipped, so the result of CreateDigitalSignatures can be
        /// passed in directly.
        /// </summary>
        public void Dispose(IEnumerable<O> overlays)
        {
            if (overlays == null) return;

            foreach (O overlay in overlays)
                overlay?.Dispose();
        }

        public IEnumerable<O> CreateDigitalSignatures(
            ObjID obj,
            Vault vault,
            IEnumerable<DigitalSignatureConfig> configs)
        {
            // The version is resolved once, so every overlay in the batch is built against the
            // same ObjVerEx rather than one re-read per config.
            ObjVer latestObjVer = vault.ObjectOperations.GetLatestObjVer(obj, true, false);
            ObjVerEx objVerEx = new(vault, latestObjVer);

            List<O> overlays = new();

            // A null configs collection is treated as empty and gives an empty list, although the
            // vault lookup above still runs first.
            foreach (DigitalSignatureConfig digitalSignatureConfig in configs ?? Array.Empty<DigitalSignatureConfig>())
            {
                try
                {
                    // The try covers certificate retrieval as well as overlay construction, so a
                    // failing certificate skips only this config.
                    O overlay = CreateDigitalSignature(objVerEx, digitalSignatureConfig);

                    // A default result from an unmatched type or placement is filtered out here
                    // instead of being treated as an error.
                    if (overlay != null)
                        overlays.Add(overlay);
                }
                catch (Exception e)
                {
                    // The failure is logged as a warning with the exception and the object
                    // version, and then the loop moves on to the next config.
                    Log.Warn(e, "Failed creating signature for object {ObjVerEx}.", objVerEx);
                }
            }

            return overlays;
        }

        private O CreateDigitalSignature(
            ObjVerEx                    objVerEx, 
            DigitalSignatureConfig      digitalSignatureConfig)
        {
            // The certificate is read from the object first because all three signature kinds take
            // it as an argument.
            Stream cert = digitalSignatureConfig.DigitalCertificate.GetFile(objVerEx);
            
            // For example, a config with SignatureType Image and SignaturePlacement Placeholder
            // goes to CreateDigitalSignatureImage here, and then to the placeholder overload with
            // the placeholder's raw text.
            return digitalSignatureConfig.SignatureType switch
            {
                DigitalSignatureType.Text  => CreateDigitalSignatureText (objVerEx, cert, digitalSignatureConfig),
                DigitalSignatureType.HTML  => CreateDigitalSignatureHtml (objVerEx, cert, digitalSignatureConfig),
                DigitalSignatureType.Image => CreateDigitalSignatureImage(objVerEx, cert, digitalSignatureConfig),
                _ => default
            };
        }

        /// <summary>
        /// The page selector, page number, certificate, password and metadata are passed
        /// identically for both placements; only the second argument differs.
        /// </summary>
        private O CreateDigitalSignatureText(
            ObjVerEx            objVerEx, 
            Stream              digitalCertificate,
            DigitalSignatureConfig    digSig
        )
        {
            // Only the placement decides the overload, and fields for the other placement are not
            // read, so a Location config need not have a placeholder set; any other placement
            // returns default.
            return digSig.SignaturePlacement switch
            {
                SignaturePlacement.Location => CreateDigitalSignatureText(
                    objVerEx, 
                    digSig.SignaturePageLocation,
                    digSig.SignaturePageSelector, 
                    digSig.SignaturePageSpecify,
                    digitalCertificate,
                    digSig.DigitalCertificatePassword,
                    digSig.SignatureMetadata,
                    digSig.DigitalSignatureText
                ),
                SignaturePlacement.Placeholder => CreateDigitalSignatureText(
                    objVerEx, 
                    digSig.SignaturePlaceholder.ToRawText(), 
                    digSig.SignaturePageSelector, 
                    digSig.SignaturePageSpecify,
                    digitalCertificate,
                    digSig.DigitalCertificatePassword,
                    digSig.SignatureMetadata,
                    digSig.DigitalSignatureText
                ),
                _ => default
            };
        }

        /// <summary>
        /// Uses the same placement split as the text helper, forwarding DigitalSignatureHtml as the
        /// content.
        /// </summary>
        private O CreateDigitalSignatureHtml(
            ObjVerEx            objVerEx, 
            Stream              digitalCertificate,
            DigitalSignatureConfig    digSig
        )
        {
            return digSig.SignaturePlacement switch
            {
                SignaturePlacement.Location => CreateDigitalSignatureHtml(
                    objVerEx, 
                    digSig.SignaturePageLocation,
                    digSig.SignaturePageSelector, 
                    digSig.SignaturePageSpecify,
                    digitalCertificate,
                    digSig.DigitalCertificatePassword,
                    digSig.SignatureMetadata,
                    digSig.DigitalSignatureHtml
                ),
                SignaturePlacement.Placeholder => CreateDigitalSignatureHtml(
                    objVerEx, 
                    digSig.SignaturePlaceholder.ToRawText(), 
                    digSig.SignaturePageSelector, 
                    digSig.SignaturePageSpecify,
                    digitalCertificate,
                    digSig.DigitalCertificatePassword,
                    digSig.SignatureMetadata,
                    digSig.DigitalSignatureHtml
                ),
                _ => default
            };
        }

        /// <summary>
        /// Uses the same placement split again, forwarding the ImageConfig in
        /// DigitalSignatureImage; any other placement returns default.
        /// </summary>
        private O CreateDigitalSignatureImage(
            ObjVerEx            objVerEx, 
            Stream              digitalCertificate,
            DigitalSignatureConfig    digSig
        )
        {
            return digSig.SignaturePlacement switch
            {
                SignaturePlacement.Location => CreateDigitalSignatureImage(
                    objVerEx, 
                    digSig.SignaturePageLocation,
                    digSig.SignaturePageSelector, 
                    digSig.SignaturePageSpecify,
                    digitalCertificate,
                    digSig.DigitalCertificatePassword,
                    digSig.SignatureMetadata,
                    digSig.DigitalSignatureImage
                ),
                SignaturePlacement.Placeholder => CreateDigitalSignatureImage(
                    objVerEx, 
                    digSig.SignaturePlaceholder.ToRawText(), 
                    digSig.SignaturePageSelector, 
                    digSig.SignaturePageSpecify,
                    digitalCertificate,
                    digSig.DigitalCertificatePassword,
                    digSig.SignatureMetadata,
                    digSig.DigitalSignatureImage
                ), 
                _ => default
            };
        }
    }
}
