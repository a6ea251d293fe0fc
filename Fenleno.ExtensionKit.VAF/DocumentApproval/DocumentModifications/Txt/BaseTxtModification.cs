/*
 * Limits TXT modifications to files whose path ends in "txt", after the checks of the shared base
 * class have passed.
 */
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Common;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using System;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Txt
{
    /// <summary>
    ///     Base class for TXT modifications.
    /// </summary>
    public abstract class BaseTxtModification : BaseModification
    {
        #region constructors

        /// <summary>
        ///     Initialises an instance of class BaseTxtModification.
        /// </summary>
        protected BaseTxtModification(Configuration config) : base(config)
        {
        }

        #endregion constructors

        #region methods

        /// <inheritdoc />
        public override void Validate(
            Vault vault,
            ObjVer obj,
            ObjectFile objFile,
            string file)
        {
            // Base checks run first, so their errors are raised before the extension check.
            base.Validate(vault, obj, objFile, file);

            // A case-insensitive suffix test on the whole path: "Notes.TXT" passes, "notes.doc"
            // throws an ArgumentException, and no dot is needed before the suffix.
            if (!file.ToLower().EndsWith("txt"))
                throw new ArgumentException("File " + file + " is not a txt file.");
        }

        #endregion methods
    }
}
