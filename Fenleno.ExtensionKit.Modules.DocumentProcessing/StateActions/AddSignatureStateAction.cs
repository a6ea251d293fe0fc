/*
 * Applies configured signatures to a vault file and returns the path of the resulting file. The
 * file may first be replaced by the one from RestoreOriginal. For .doc/.docx files, a
 * Word-document pass applies the placeholder signatures, and the file then goes through
 * ConvertToPdf to a PDF pass for the remaining configs. Any other file goes straight through
 * ConvertToPdf to the PDF pass with the whole config list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Signature;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class AddSignatureStateAction : StateAction
    {
        public IEnumerable<SignatureConfig> SignatureConfig { get; }

        public bool FromOriginal { get; set; }

        public AddSignatureStateAction(Impersonation impersonation, IEnumerable<SignatureConfig> signatureConfig,
            IEnumerable<string> filenameWildcards, bool fromOriginal, Configuration config) :
            base(impersonation, filenameWildcards, config)
        {
            SignatureConfig = signatureConfig;
            FromOriginal = fromOriginal;
        }

        protected override string ExecuteModifications(MFilesAPI.Vault vault, MFilesAPI.ObjVer obj, MFilesAPI.ObjectFile objFile, string file,
            out MFilesAPI.ObjectFile[] createdFiles, out string newTitle, out List<MFilesAPI.PropertyValue> propertyValues)
        {
            createdFiles = null;
            newTitle = null;
            propertyValues = null;

            // When set, the path from RestoreOriginal replaces the incoming one; a null result
            // then ends the action with null and createdFiles left null.
            if (FromOriginal)
            {
                file = RestoreOriginal(vault, obj, objFile, file, FilenameWildcards);
            }

            if (file == null)
            {
                return null;
            }

            // A null configuration becomes an empty list, so the filters below and the PDF pass
            // still run without null checks.
            var config = SignatureConfig?.ToList()
                         ?? new List<SignatureConfig>();

            // The dot is stripped and the text lowercased so the comparison ignores case, for
            // example report.DOCX gives docx.
            var ext = new FileInfo(file).Extension.TrimStart('.').ToLower();

            if (ext == "docx" || ext == "doc")
            {
                var placeHolderConfigs = config.Where(c => c != null && c.Placement == SignaturePlacement.Placeholder);
                var modification = new AddSignatureModification<Aspose.Words.Document, AsposeWordOverlay>
                    (new AsposeWordSignatureFactory(), placeHolderConfigs, Config);
                file = modification.Execute(vault, obj, objFile, file, out createdFiles);

                // Narrowing to Location configs stops placeholder signatures from being applied a
                // second time in the PDF pass. Files that are not Word documents skip this
                // narrowing, so their whole list goes on.
                config = config.Where(c => c != null && c.Placement == SignaturePlacement.Location).ToList();
            }

            file = ConvertToPdf(vault, obj, objFile, file);
            var modificationPdf = new AddSignatureModification<Aspose.Pdf.Document, Aspose.Pdf.Page, AsposePdfOverlay>
                (new AsposePdfSignatureFactory(), config, Config);
            // This out value overwrites whatever createdFiles the Word pass produced.
            return modificationPdf.Execute(vault, obj, objFile, file, out createdFiles);
        }
    }
}
