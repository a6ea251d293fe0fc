/*
 * Accepts a file for txt modifications only if the base validation passes and the lowercased file
 * name ends in "txt". Any other name throws an ArgumentException that names the file.
 */
using System;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Txt
{
    public abstract class BaseTxtModification : BaseModification
    {
        protected BaseTxtModification(Configuration config) : base(config)
        {
        }

        public override void Validate(MFilesAPI.Vault vault, MFilesAPI.ObjVer obj, MFilesAPI.ObjectFile objFile, string file)
        {
            base.Validate(vault, obj, objFile, file);

            // Lowercasing first means a name such as "Notes.TXT" also passes the check.
            if (!file.ToLower().EndsWith("txt"))
            {
                throw new ArgumentException("File " + file + " is not a txt file.");
            }
        }
    }
}
