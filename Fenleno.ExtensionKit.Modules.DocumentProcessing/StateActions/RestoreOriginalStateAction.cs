/*
 * Restores original files behind matched PDFs. The base class is always given "*.pdf" for
 * matching, while the caller's wildcards are kept separately to locate the originals, which are
 * passed to RestoreOriginal without a label.
 */
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class RestoreOriginalStateAction : StateAction
    {
        public IEnumerable<string> OriginalFilenameWildcards { get; set; }

        public RestoreOriginalStateAction(Impersonation impersonation, IEnumerable<string> filenameWildcards,
            Configuration config)
            : base(impersonation, new[] { "*.pdf" }, config)
        {
            this.OriginalFilenameWildcards = filenameWildcards;
        }

        protected override string ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdFiles, out string newTitle,
            out List<PropertyValue> propertyValues)
        {
            createdFiles = new ObjectFile[0];
            newTitle = null;
            propertyValues = null;

            return RestoreOriginal(vault, obj, objFile, file, this.OriginalFilenameWildcards, null);
        }
    }
}
