/*
 * Runs only the base ConvertToPdf step on the file and reports no title, property or created-file
 * changes.
 */
using System.Collections.Generic;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class ConvertToPdfStateAction : StateAction
    {
        public ConvertToPdfStateAction(Impersonation impersonation, IEnumerable<string> filenameWildcards, Configuration config) : 
            base(impersonation, filenameWildcards, config)
        {
        }

        protected override string ExecuteModifications(MFilesAPI.Vault vault, MFilesAPI.ObjVer obj, MFilesAPI.ObjectFile objFile, string file,
            out MFilesAPI.ObjectFile[] createdFiles, out string newTitle, out List<MFilesAPI.PropertyValue> propertyValues)
        {
            // An empty array, not null, reports that no extra files were created, while title and
            // properties are left null.
            createdFiles = new MFilesAPI.ObjectFile[0];
            newTitle = null;
            propertyValues = null;

            // Whatever path ConvertToPdf returns becomes the action's result.
            return ConvertToPdf(vault, obj, objFile, file);
        }
    }
}
