/*
 * Adds signatures to a document file and returns the path of the signed result. If requested, it
 * first swaps the working file for the one RestoreOriginal returns. For .docx and .doc files,
 * placeholder signatures are applied through the Word modification. The file is then converted to
 * PDF, and the remaining signature configs are drawn through the PDF modification.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Docx;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Pdf;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Signature;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.StateActions
{
    public class AddSignatureStateAction
        : StateAction
    {
        public IEnumerable<SignatureConfig> SignatureConfig
        {
            get
            {
                return _signatureConfig;
            }
        }

        public bool FromOriginal { get; set; }

        private readonly IEnumerable<SignatureConfig> _signatureConfig;

        public AddSignatureStateAction(Impersonation impersonation, IEnumerable<SignatureConfig> signatureConfig, IEnumerable<string> filenameWildcards, bool fromOriginal, Config.DocumentApproval.Configuration config)
            : base(impersonation, filenameWildcards, config)
        {
            this._signatureConfig = signatureConfig;
            this.FromOriginal = fromOriginal;
        }

        protected override string ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, string file)
        {
            if (this.FromOriginal)
            {
                // Every later step works on the returned path, not on the file passed in.
                file = RestoreOriginal(vault, obj, objFile, file, this.FilenameWildcards);
            }

            // A null config becomes an empty list. It is materialised once so it can be filtered
            // and reassigned below.
            var list = this.SignatureConfig?.ToList() ?? new List<SignatureConfig>();
            // For example, "Report.DOCX" gives "docx".
            var type = (new FileInfo(file)).Extension.TrimStart('.').ToLower();
            switch (type)
            {
                case "docx":
                case "doc":
                    file = new AddSignatureModification<Aspose.Words.Document, AsposeWordOverlay>(new AsposeWordSignatureFactory(), list.Where(c => c.Placement == SignaturePlacement.Placeholder), base.Config).Execute(vault, obj, objFile, file);
                    // Placeholder configs were already used on the Word file, so only Location
                    // configs reach the PDF step. Non-Word files keep the full list.
                    list = list.Where(c => c.Placement == SignaturePlacement.Location).ToList();
                    break;
                default:
                    break;
            }

            // Runs for every file type, so the PDF step always receives this call's result.
            file = ConvertToPdf(vault, obj, objFile, file);
            return new AddSignatureModification<Aspose.Pdf.Document, Aspose.Pdf.Page, AsposePdfOverlay>(new AsposePdfSignatureFactory(), list, base.Config).Execute(vault, obj, objFile, file);
        }
    }
}
