/*
 * Strips stamps from a PDF through a shared helper, overwriting the file and returning the same
 * path without creating other files.
 */
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf
{
    /// <summary>
    /// Removes watermarks on a pdf file.
    /// </summary>
    public class RemoveWatermarksModification : BasePdfModification
    {
        public RemoveWatermarksModification(Configuration config) : base(config) { }

        protected override string Modify
        (
            Vault vault,
            ObjVer obj,
            ObjectFile objFile,
            string file,
            out ObjectFile[] createdFiles
        )
        {
            createdFiles = new ObjectFile[0];

            // Passing the same path twice makes the helper write its output over the input.
            AsposePdfHelpers.RemoveStamps(file, file);

            return file;
        }
    }
}
