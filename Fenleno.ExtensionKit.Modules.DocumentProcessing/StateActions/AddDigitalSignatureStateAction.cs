/*
 * A state action that adds a digital signature to a document. A null stream gives null. A file
 * whose extension is not PDF is first converted through the base class's ConvertToPdf, and the PDF
 * stream is then passed to an AddDigitalSignatureModification built on an Aspose PDF overlay and
 * signature factory. The action sets no new title or property values, and any created files come
 * from the modification.
 */
using MFilesAPI;
using System.Collections.Generic;
using System.IO;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.DigitalSignature;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class AddDigitalSignatureStateAction : StateAction
    {
        public DigitalSignatureConfig SignatureConfig { get; }

        public AddDigitalSignatureStateAction(Impersonation impersonation, DigitalSignatureConfig signatureConfig, IEnumerable<string> filenameWildcards, Configuration config)
            : base(impersonation, filenameWildcards, config)
        {
            SignatureConfig = signatureConfig;
        }

        protected override Stream ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, Stream file, out ObjectFile[] createdFiles, out string newTitle, out List<PropertyValue> propertyValues, ModifiedDocumentInfo docInfo)
        {
            // Out parameters must be assigned before the early return on a null stream, so all
            // three start as null.
            createdFiles = null;
            newTitle = null;
            propertyValues = null;

            if (file == null)
                return null;

            // Only the extension reported in docInfo decides whether conversion runs, not the
            // stream contents.
            if (!FileHelpers.IsPdfFileExtension(docInfo.Extension.ToLower()))
            {
                file = ConvertToPdf(vault, obj, objFile, file, docInfo);
            }

            // A new modification is built on each call from the signature settings and the shared
            // configuration.
            var addDigitalSignatureModification = new AddDigitalSignatureModification<AsposePdfOverlay<Stream>>(new AsposePdfDigitalSignatureFactory(), SignatureConfig, Config);
            return addDigitalSignatureModification.Execute(vault, obj, objFile, file, out createdFiles, docInfo);
        }
    }
}
