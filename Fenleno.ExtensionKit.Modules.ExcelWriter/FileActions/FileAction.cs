using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions;
using MFilesAPI.Extensions;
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
        /// Runs the action on the object's matching files without checking in (ActionExecutionMode SingleVersion): each
        /// changed file goes into filesForUpdate for the caller's one check-in. A file an earlier action already changed is
        /// modified from that content and its entry replaced, so every action's change lands in the file.
        /// </summary>
        public void ExecuteSingleAction(Common.Config.Common.Rules.FileBasedRule rule, MFilesAPI.ObjID objId, MFilesAPI.Vault vault, Common.Config.Common.Target.CopyModeExt copyMode,
            List<Common.VaultModifications.ObjectFileForUpdate> filesForUpdate, string moduleName, MFilesAPI.ObjID sourceObjId = null)
        {
            if (rule == null || objId == null || vault == null || filesForUpdate == null)
                return;
            Log.Trace("{Module} rule {Rule} executing {Action} on object {Obj}.", moduleName, rule.Name, GetType().Name, objId.TryGetObjIDString());
            var objVer = vault.ObjectOperations?.GetLatestObjVerEx(objId, false, false, false);
            var objVerEx = new MFiles.VAF.Common.ObjVerEx(vault, objVer);
            var sourceObjVer = sourceObjId == null ? null : vault.ObjectOperations?.GetLatestObjVerEx(sourceObjId, false, false, false);
            var sourceFile = sourceObjVer == null ? null : vault.ObjectFileOperations?.GetFiles(sourceObjVer)?.Cast<MFilesAPI.ObjectFile>()
                .FirstOrDefault(f => Common.Helpers.ObjectHelpers.FilenameMatchesWildcard(objVerEx, f, SourceFilenameWildcards));
            // As in ExecuteAction: with a source object (or in overwrite mode) the target wildcards pick the files.
            var wildcards = copyMode == Common.Config.Common.Target.CopyModeExt.Overwrite || sourceObjVer != null ? TargetFilenameWildcards : SourceFilenameWildcards;
            foreach (var objFile in vault.ObjectFileOperations?.GetFiles(objVer)?.Cast<MFilesAPI.ObjectFile>()
                         .Where(f => Common.Helpers.ObjectHelpers.FilenameMatchesWildcard(objVerEx, f, wildcards)).ToList() ?? new List<MFilesAPI.ObjectFile>())
            {
                var earlier = filesForUpdate.FindIndex(f => f?.CurrentFile?.ID == objFile.ID);
                if (earlier < 0)
                {
                    ExecuteActionOnFile(vault, objVer, objFile, copyMode, out var updatedFile, sourceObjVer, sourceFile);
                    if (updatedFile != null)
                        filesForUpdate.Add(updatedFile);
                    continue;
                }
                var content = new System.IO.MemoryStream();
                filesForUpdate[earlier].UpdatedFile.Position = 0;
                filesForUpdate[earlier].UpdatedFile.CopyTo(content);
                content.Position = 0;
                var result = ExecuteModifications(vault, objVer, objFile, content, copyMode, ErrorHandlingBehaviour, sourceObjVer ?? objVer, sourceFile);
                if (result != null)
                    filesForUpdate[earlier] = new Common.VaultModifications.ObjectFileForUpdate(objFile, result);
            }
        }

        /// <summary>
        /// Stream-based modification: returns the modified content, or null to leave the file unchanged.
        /// </summary>
        protected virtual System.IO.Stream ExecuteModifications(MFilesAPI.Vault vault, MFilesAPI.ObjVer obj, MFilesAPI.ObjectFile objFile, System.IO.Stream objFileStream, Common.Config.Common.Target.CopyModeExt copyMode,
            Common.Config.Common.Rules.ErrorHandlingBehaviour errorHandlingBehaviour, MFilesAPI.ObjVer sourceObj = null, MFilesAPI.ObjectFile sourceFile = null)
            => null;
    }
}
