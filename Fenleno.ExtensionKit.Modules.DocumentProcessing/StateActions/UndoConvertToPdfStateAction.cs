/*
 * State action that reverses a PDF conversion: it targets PDF files and hands them to
 * UndoConvertToPdf along with wildcards for finding the original files.
 */
using System.Collections.Generic;
using Aspose.Pdf;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;
using MFiles.VAF.Extensions;
using Aspose.Words;
using Fenleno.ExtensionKit.Common.Services;
using Fenleno.ExtensionKit.Common.Exceptions;
using Document = Aspose.Pdf.Document;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class UndoConvertToPdfStateAction : StateAction
    {
        public IEnumerable<string> OriginalFilenameWildcards { get; set; }

        /// <summary>
        /// The base always receives the fixed "*.pdf" wildcard, while the caller's wildcards are
        /// kept separately to locate the originals.
        /// </summary>
        public UndoConvertToPdfStateAction(Impersonation impersonation, IEnumerable<string> filenameWildcards, Configuration config) 
            : base(impersonation, new[] { "*.pdf" }, config)
        {
            OriginalFilenameWildcards = filenameWildcards;
        }

        protected override string ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile,string file,out ObjectFile[] createdFiles, out string newTitle, out List<PropertyValue> propertyValues)
        {
            // This action creates no files, title or properties, so the outputs are empty or null;
            // the return value comes straight from UndoConvertToPdf.
            createdFiles = new ObjectFile[] { };
            newTitle = null;
            propertyValues = null;
   

            return UndoConvertToPdf(vault, obj, objFile, file, OriginalFilenameWildcards, null);
        }
    }
}
