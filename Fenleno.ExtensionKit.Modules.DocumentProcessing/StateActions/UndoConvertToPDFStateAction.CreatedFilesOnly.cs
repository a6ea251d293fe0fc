/*
 * Handles state transitions on PDF files by passing each matched file, together with the
 * separately kept original-filename wildcards, to UndoConvertToPdf and reporting nothing else
 * back.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Extensions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Caches;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Models;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class UndoConvertToPDFStateAction : StateAction
    {
        public IEnumerable<string> OriginalFilenameWildcards { get; set; }

        public UndoConvertToPDFStateAction(ExtensionKit.Common.Config.Common.Impersonation impersonation, IEnumerable<string> filenameWildcards, Modules.DocumentProcessing.Config.Configuration config)
            : base(impersonation, new string[] { "*.pdf" }, config)
        {
            // Kept apart from the base's fixed "*.pdf" filter and used only in the
            // UndoConvertToPdf call.
            OriginalFilenameWildcards = filenameWildcards;
        }

        protected override string ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdFiles, out string newTitle, out List<PropertyValue> propertyValues)
        {
            // Returns an empty file array and null title and property values; the result string is
            // whatever UndoConvertToPdf returns, with its last argument null.
            createdFiles = new ObjectFile[] { };
            newTitle = null;
            propertyValues = null;
            return UndoConvertToPdf(vault, obj, objFile, file, OriginalFilenameWildcards, null);
        }
    }
}
