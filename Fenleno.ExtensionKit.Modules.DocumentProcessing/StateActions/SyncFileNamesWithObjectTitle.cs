/*
 * Renames an object's file to the object's current title, but only when the file's title equals a
 * title found in the object's history. A file name that never matched any title is kept. The
 * method reads the latest object info, wraps it in ObjVerEx to get its title and history, reports
 * the new name through newTitle and returns the file path unchanged.
 */
using System.Collections.Generic;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class SyncFileNamesWithObjectTitle : StateAction
    {
        public SyncFileNamesWithObjectTitle(Impersonation impersonation, IEnumerable<string> filenameWildcards, Configuration config)
            : base(impersonation, filenameWildcards, config)
        {
        }

        protected override string ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdFiles, out string newTitle,
            out List<PropertyValue> propertyValues)
        {
            createdFiles = new ObjectFile[0];
            newTitle = null;
            propertyValues = null;

            var fileTitle = objFile.Title;
            // Passing true asks for the latest version of the object, which need not be the
            // version in obj.
            var objVersion = vault.ObjectOperations.GetObjectInfo(obj, true, false);
            var objVerEx = new ObjVerEx(vault, objVersion.ObjVer);
            var objTitle = objVerEx != null ? objVerEx.Title : null;

            // make sure they are actually different
            if(fileTitle == objTitle)
            {
                return file;
            }

            // only if the file name has matched a title in the object's history
            if(TitleChanged(objVerEx, fileTitle))
            {
                // Example: an object once titled "Draft" and now "Final", with a file titled
                // "Draft", yields newTitle "Final".
                newTitle = objTitle;
            }

            return file;
        }

        /// <summary>
        /// Scans every version in History and returns true on the first exact, case-sensitive title
        /// match. An empty history gives false.
        /// </summary>
        private bool TitleChanged(ObjVerEx objVerEx, string targetTitleValue)
        {
            foreach(var item in objVerEx.History)
            {
                if(item.Title == targetTitleValue)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
