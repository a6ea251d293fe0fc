/*
 * Runs a fixed three-step sequence on one vault object. Unless FromOriginal is set, a
 * RestoreFromPdfAction runs first. A ConvertToPdfAction then converts the files whose names match
 * FilenameWildcard. Last, the subclass's ExecutePdfAction does its own work on the same object ID.
 * The sealed ExecuteAction fixes this order, so derived actions supply only the final step and can
 * use the wildcard test and GetMatchingSourceFiles to pick files.
 */
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;
using Fenleno.ExtensionKit.VAF.Logging;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using MFilesAPI;
using MFiles.VAF.Common;
using Fenleno.VAF.Helpers.Extensions;
using Config = Fenleno.ExtensionKit.VAF.DocumentApproval.Config;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Actions
{
    public abstract class BasePdfAction : Action
    {
        public bool FromOriginal { get; set; }

        private readonly string _filenameWildcard;

        public string FilenameWildcard
        {
            get { return _filenameWildcard; }
        }

        protected abstract ObjVer ExecutePdfAction(ObjID objID, Vault vault);

        protected BasePdfAction(Config.Configuration config, string filenameWildcard, bool fromOriginal, Log log) : base(config, log)
        {
            _filenameWildcard = filenameWildcard;
            FromOriginal = fromOriginal;
        }

        private ObjVer BeforePdfAction(ObjID objID, Vault vault)
        {
            if (objID == null) throw new ArgumentNullException(nameof(objID), "Error preparing document for pdf action.");
            if (vault == null) throw new ArgumentNullException(nameof(vault), "Error preparing document for pdf action.");

            // When FromOriginal is false the restore runs before conversion, so the conversion
            // below starts from the object as that action leaves it.
            if (!FromOriginal)
            {
                new RestoreFromPdfAction(Config, Log)
                    .ExecuteAction(objID, vault);
            }

            return new ConvertToPdfAction(FilenameWildcard, Config, Log)
                .ExecuteAction(objID, vault);
        }

        public sealed override ObjVer ExecuteAction(ObjID objID, Vault vault)
        {
            BeforePdfAction(objID, vault);
            // The subclass receives only the object ID, not the version produced by the steps
            // above.
            return ExecutePdfAction(objID, vault);
        }

        /// <summary>
        /// The wildcard first goes through the object's ExpandPlaceholderText and then
        /// WildcardToRegex, so the pattern can differ per object. Matching has a one-minute
        /// timeout, and a null file never matches.
        /// </summary>
        protected bool FilenameWildcardMatches(ObjVerEx obj, ObjectFile file) => file != null
            && Regex.IsMatch(file.GetNameForFileSystem(), 
            obj.ExpandPlaceholderText(FilenameWildcard, true, false).WildcardToRegex(), 
                RegexOptions.None, new TimeSpan(0, 0, 1, 0));

        protected SourceObjectFiles GetMatchingSourceFiles(ObjVerEx obj)
        {
            var filesVaultOrigFile = obj.Vault.ObjectFileOperations.GetFiles(obj.ObjVer);
            var filesInEditorSF = MFFileHelper.ObjectFilesToSourceFiles(obj.Vault, filesVaultOrigFile)
                ?.Cast<SourceObjectFile>();
            var filesToReplace = new SourceObjectFilesClass();

            // Find files matching the filter
            foreach (ObjectFile filesVaultOrig in filesVaultOrigFile)
            {
                if (!FilenameWildcardMatches(obj, filesVaultOrig))
                    continue;

                // Try find a match in the files in the editor
                var fileInEditorSF = filesInEditorSF.FirstOrDefault(sf =>
                    sf.Title == filesVaultOrig.Title &&
                    sf.Extension == filesVaultOrig.Extension);
                if (fileInEditorSF == null)
                    continue;
                // Index -1 appends the file at the end of the collection.
                filesToReplace.Add(-1, fileInEditorSF);
            }

            return filesToReplace;
        }
    }
}
