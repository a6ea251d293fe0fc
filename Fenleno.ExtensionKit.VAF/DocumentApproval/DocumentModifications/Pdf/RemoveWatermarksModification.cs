/*
 * Strips stamps from a PDF and hands the same path on, so any step that follows works on the
 * stripped file.
 */
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Pdf
{
    /// <summary>
    ///     Remove watermarks modification.
    /// </summary>
    public class RemoveWatermarksModification : BasePdfModification
    {
        #region constructors

        /// <summary>
        ///     Initialises an instance of class RemoveWatermarksModification.
        /// </summary>
        public RemoveWatermarksModification(Configuration config) : base(config)
        {
        }

        #endregion constructors

        #region methods

        /// <inheritdoc />
        protected override string Modify(
            Vault vault,
            ObjVer obj,
            ObjectFile objFile,
            string file)
        {
            // The same path is passed as source and target, so the output is written to the
            // input's own location and no new path is produced.
            AsposePdfHelpers.RemoveStamps(file, file);

            return file;
        }

        #endregion methods
    }
}
