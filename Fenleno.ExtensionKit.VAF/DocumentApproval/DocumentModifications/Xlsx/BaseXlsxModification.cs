/*
 * Limits Excel modifications to files whose path ends in "xlsx" or "xls", after the shared base
 * checks have passed.
 */
using System;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Common;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Xlsx
{
    /// <summary>
    ///     Base class for XLSX modifications.
    /// </summary>
    public abstract class BaseXlsxModification : BaseModification
    {
        #region constructors

        /// <summary>
        ///     Initialises an instance of class BaseXlsxModification.
        /// </summary>
        protected BaseXlsxModification(Configuration config) : base(config)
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
            // Base checks run first, so their errors come before the extension test.
            base.Validate(vault, obj, objFile, file);

            // Both suffixes are tested on the lowered path, so "Budget.XLS" and "budget.xlsx" pass
            // while "budget.csv" throws an ArgumentException.
            if (!file.ToLower().EndsWith("xlsx") && !file.ToLower().EndsWith("xls"))
                throw new ArgumentException("File " + file + " is not a valid MS Excel file.");
        }

        #endregion methods
    }
}
