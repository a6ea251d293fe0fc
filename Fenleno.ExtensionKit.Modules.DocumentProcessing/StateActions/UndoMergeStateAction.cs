/*
 * State action that restores a merged document's original file through RestoreOriginal, using
 * wildcards derived from the configured ones.
 */
using MFilesAPI;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using System.Linq;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class UndoMergeStateAction : StateAction
    {
        /// <summary>
        /// A trailing ".pdf" is stripped, so "*.docx.pdf" becomes "*.docx"; other entries stay
        /// unchanged, the match is case-sensitive, and a null FilenameWildcards gives null.
        /// </summary>
        public IEnumerable<string> OriginalFilenameWildcards => FilenameWildcards?.Select(w => w.EndsWith(".pdf") ? w.Substring(0, w.Length - ".pdf".Length) : w);

        public UndoMergeStateAction(Impersonation impersonation, IEnumerable<string> filenameWildcards, Configuration config)
            : base(impersonation, filenameWildcards, config)
        {
        }
        protected override string ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, string file,out ObjectFile[] createdFiles, out string newTitle, out List<PropertyValue> propertyValues)
        {
            // No files, title or properties are produced, so the outputs are empty or null and
            // RestoreOriginal's result is returned together with the action's Label.
            createdFiles = new ObjectFile[] { };
            newTitle = null;
            propertyValues = null;
            return RestoreOriginal(vault, obj, objFile, file, OriginalFilenameWildcards, Label);
         }
    }
}
