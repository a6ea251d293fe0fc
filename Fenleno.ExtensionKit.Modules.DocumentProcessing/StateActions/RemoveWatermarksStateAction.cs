/*
 * Removes watermarks from a matched file, choosing a modification by the file's extension. PDF
 * files go to the PDF remover, .doc and .docx files to the Word remover, and anything else is
 * returned unchanged. Title and properties are never set here.
 */
using System.Collections.Generic;
using System.IO;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class RemoveWatermarksStateAction : StateAction
    {
        public RemoveWatermarksStateAction(Impersonation impersonation, IEnumerable<string> filenameWildcards, Configuration config)
            : base(impersonation, filenameWildcards, config)
        {
        }

        protected override string ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdFiles, out string newTitle,
            out List<PropertyValue> propertyValues)
        {
            createdFiles = new ObjectFile[0];
            newTitle = null;
            propertyValues = null;

            // A null path returns null before FileInfo is built, since constructing FileInfo from
            // null throws.
            if(file == null)
            {
                return null;
            }

            // The extension is compared lowercased and without its dot, so "Report.PDF" gives
            // "pdf".
            var ext = new FileInfo(file).Extension.TrimStart('.').ToLower();

            if(ext == "pdf")
            {
                // The modification's result becomes the returned file, and its created files
                // replace the empty array set above.
                return new DocumentModifications.Pdf.RemoveWatermarksModification(this.Config).Execute(vault, obj, objFile, file, out createdFiles);
            }

            else if((ext == "docx" || ext == "doc"))
            {
                return new DocumentModifications.Docx.RemoveWatermarksModification(this.Config).Execute(vault, obj, objFile, file, out createdFiles);
            }

            else
            {
                createdFiles = new ObjectFile[0];
            }

            // no change
            return file;
        }
    }
}
