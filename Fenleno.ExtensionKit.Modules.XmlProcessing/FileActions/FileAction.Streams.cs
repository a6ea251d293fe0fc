// Joins the stream-based XML actions (AddElementAction, RemoveElementAction) and the
// module's calls (ExecuteAction with the module name, ExecuteSingleAction) to the common file action, as the Word and
// Excel writers' FileAction do.
namespace Fenleno.ExtensionKit.Modules.XmlProcessing.FileActions
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using MFilesAPI;
    using MFiles.VAF.Common;
    using Fenleno.ExtensionKit.Common;
    using Fenleno.ExtensionKit.Common.Config.Common.Rules;
    using Fenleno.ExtensionKit.Common.Config.Common.Target;
    using Fenleno.ExtensionKit.Common.Helpers;
    using Fenleno.ExtensionKit.Common.VaultModifications;
    using Fenleno.VAF.Helpers.Extensions;

    public abstract partial class FileAction
    {
        /// <summary>
        /// Error handling handed to the stream-based actions.
        /// </summary>
        public ErrorHandlingBehaviour ErrorHandlingBehaviour { get; set; }

        /// <summary>
        /// Runs the action on the object's matching files and checks in one new version (MultiVersion).
        /// </summary>
        public ObjVer ExecuteAction(FileBasedRule rule, ObjID objId, Vault vault, CopyModeExt copyMode, string moduleName)
        {
            Log.Trace("{Module} rule {Rule} executing {Action}.", moduleName, rule?.Name, GetType().Name);
            ErrorHandlingBehaviour = rule?.ErrorHandlingBehaviour ?? ErrorHandlingBehaviour;
            return ExecuteAction(rule, objId, vault, copyMode);
        }

        /// <summary>
        /// The file is read into memory, modified, and a returned stream replaces the file content.
        /// </summary>
        protected override void ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, CopyModeExt copyMode,
            out ObjectFileForUpdate updatedFile, ObjVer sourceObj = null, ObjectFile sourceFile = null)
        {
            updatedFile = null;
            if (objFile == null)
                return;
            var result = ExecuteModifications(vault, obj, objFile, ReadFile(vault, objFile), copyMode, ErrorHandlingBehaviour, sourceObj ?? obj, sourceFile);
            if (result != null)
                updatedFile = new ObjectFileForUpdate(objFile, result);
        }

        /// <summary>
        /// Runs the action on the object's matching files without checking in (SingleVersion): each changed file goes
        /// into filesForUpdate for the caller's one check-in; a file an earlier action changed is modified from that
        /// content and its entry replaced.
        /// </summary>
        public void ExecuteSingleAction(FileBasedRule rule, ObjID objId, Vault vault, CopyModeExt copyMode,
            List<ObjectFileForUpdate> filesForUpdate, string moduleName, ObjID sourceObjId = null)
        {
            if (rule == null || objId == null || vault == null || filesForUpdate == null)
                return;
            Log.Trace("{Module} rule {Rule} executing {Action} on object {Obj}.", moduleName, rule.Name, GetType().Name, objId.TryGetObjIDString());
            ErrorHandlingBehaviour = rule.ErrorHandlingBehaviour;
            var objVer = vault.ObjectOperations?.GetLatestObjVerEx(objId, false, false, false);
            var objVerEx = new ObjVerEx(vault, objVer);
            foreach (var objFile in vault.ObjectFileOperations?.GetFiles(objVer)?.Cast<ObjectFile>()
                         .Where(f => ObjectHelpers.FilenameMatchesWildcard(objVerEx, f, SourceFilenameWildcards)).ToList() ?? new List<ObjectFile>())
            {
                var earlier = filesForUpdate.FindIndex(f => f?.CurrentFile?.ID == objFile.ID);
                Stream content;
                if (earlier < 0)
                    content = ReadFile(vault, objFile);
                else
                {
                    content = new MemoryStream();
                    filesForUpdate[earlier].UpdatedFile.Position = 0;
                    filesForUpdate[earlier].UpdatedFile.CopyTo(content);
                    content.Position = 0;
                }
                var result = ExecuteModifications(vault, objVer, objFile, content, copyMode, ErrorHandlingBehaviour, objVer, null);
                if (result == null)
                    continue;
                if (earlier < 0)
                    filesForUpdate.Add(new ObjectFileForUpdate(objFile, result));
                else
                    filesForUpdate[earlier] = new ObjectFileForUpdate(objFile, result);
            }
        }

        /// <summary>
        /// Stream-based modification: returns the modified content, or null to leave the file unchanged.
        /// </summary>
        protected abstract Stream ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, Stream objFileStream, CopyModeExt copyMode,
            ErrorHandlingBehaviour errorHandlingBehaviour, ObjVer sourceObj = null, ObjectFile sourceFile = null);

        private static Stream ReadFile(Vault vault, ObjectFile objFile)
        {
            var content = new MemoryStream();
            using (var location = new UniqueTmpFileDownloadLocation())
            {
                location.CleanDirectoryOnDisposal = true;
                using (var fileStream = location.DownloadFile(objFile, vault).TargetFile.OpenRead())
                    fileStream.CopyTo(content);
            }
            content.Position = 0;
            return content;
        }
    }
}
