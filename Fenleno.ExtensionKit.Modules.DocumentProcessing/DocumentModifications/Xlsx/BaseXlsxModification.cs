/*
 * Accepts a file for Excel modifications only if the base validation passes and the lowercased
 * name ends in "xlsx" or "xls". Any other name throws an ArgumentException.
 */
using System;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Xlsx
{
    public abstract class BaseXlsxModification : BaseModification
    {
        protected BaseXlsxModification(Configuration config) : base(config)
        {
        }

        public override void Validate(MFilesAPI.Vault vault, MFilesAPI.ObjVer obj, MFilesAPI.ObjectFile objFile, string file)
        {
            base.Validate(vault, obj, objFile, file);

            // Both endings are tested because "xls" is not a suffix of "xlsx". Lowercasing lets a
            // name like "Book.XLS" pass.
            if (!file.ToLower().EndsWith("xlsx") && !file.ToLower().EndsWith("xls")) 
                throw new ArgumentException("File " + file + " is not a valid MS Excel file.");
        }
    }
}
