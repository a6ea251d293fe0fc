using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.FileActions
{
    /// <summary>
    /// Base for spreadsheet file actions; adds the module configuration to the source and target
    /// wildcard handling of the common file action.
    /// </summary>
    public abstract class FileAction : Common.FileAction
    {
        public Configuration Config { get; }

        protected FileAction(IEnumerable<string> sourceFilenameWildcards, IEnumerable<string> targetFilenameWildcards, Configuration config) : base(sourceFilenameWildcards, targetFilenameWildcards)
        {
            // Null configuration is rejected at construction, so derived actions may read Config
            // without checking.
            Config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Error handling handed to the stream-based actions (Cell, CopyContent).
        /// </summary>
        public Common.Config.Common.Rules.ErrorHandlingBehaviour ErrorHandlingBehaviour { get; set; }

        /// <summary>
        /// Joins the stream-based actions to the common file action: the file is read into memory, modified, and a
        /// returned stream replaces the file content (as in the Word writer's FileAction).
        /// </summary>
        protected override void ExecuteModifications(MFilesAPI.Vault vault, MFilesAPI.ObjVer obj, MFilesAPI.ObjectFile objFile, Common.Config.Common.Target.CopyModeExt copyMode,
            out Common.VaultModifications.ObjectFileForUpdate updatedFile, MFilesAPI.ObjVer sourceObj = null, MFilesAPI.ObjectFile sourceFile = null)
        {
            updatedFile = null;
            if (objFile == null)
                return;
            var content = new System.IO.MemoryStream();
            using (var temporaryFileDownloadLocation = new Common.UniqueTmpFileDownloadLocation())
            {
                temporaryFileDownloadLocation.CleanDirectoryOnDisposal = true;
                using (var fileStream = temporaryFileDownloadLocation.DownloadFile(objFile, vault).TargetFile.OpenRead())
                    fileStream.CopyTo(content);
            }
            content.Position = 0;
            var result = ExecuteModifications(vault, obj, objFile, content, copyMode, ErrorHandlingBehaviour, sourceObj ?? obj, sourceFile);
            if (result != null)
                updatedFile = new Common.VaultModifications.ObjectFileForUpdate(objFile, result);
        }

        /// <summary>
        /// Stream-based modification: returns the modified content, or null to leave the file unchanged.
        /// </summary>
        protected virtual System.IO.Stream ExecuteModifications(MFilesAPI.Vault vault, MFilesAPI.ObjVer obj, MFilesAPI.ObjectFile objFile, System.IO.Stream objFileStream, Common.Config.Common.Target.CopyModeExt copyMode,
            Common.Config.Common.Rules.ErrorHandlingBehaviour errorHandlingBehaviour, MFilesAPI.ObjVer sourceObj = null, MFilesAPI.ObjectFile sourceFile = null)
            => null;
    }
}
