/*
 * Undoes a signing step by restoring the original file behind each matched file. The matching
 * wildcards are reused to build patterns for those originals, and the work goes to the base
 * class's RestoreOriginal together with Label, with no new files, title or properties.
 */
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class RemoveSignaturesStateAction : StateAction
    {
        public IEnumerable<string> OriginalFilenameWildcards
        {
            get
            {
                var filenameWildcards = this.FilenameWildcards;
                // Strips a lowercase trailing ".pdf" from each wildcard, so "*.docx.pdf" yields
                // "*.docx" and "*.pdf" yields "*". Other or null entries pass through, and a null
                // list yields null.
                return filenameWildcards?.Select(w =>
                {
                    if(w != null && w.EndsWith(".pdf"))
                    {
                        return w.Substring(0, w.Length - ".pdf".Length);
                    }

                    return w;
                });
            }
        }

        public RemoveSignaturesStateAction(Impersonation impersonation, IEnumerable<string> filenameWildcards, Configuration config)
            : base(impersonation, filenameWildcards, config)
        {
        }

        protected override string ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdFiles, out string newTitle,
            out List<PropertyValue> propertyValues)
        {
            createdFiles = new ObjectFile[0];
            newTitle = null;
            propertyValues = null;

            return RestoreOriginal(vault, obj, objFile, file, this.OriginalFilenameWildcards, Label);
        }
    }
}
