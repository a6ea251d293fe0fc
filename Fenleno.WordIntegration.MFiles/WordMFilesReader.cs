/*
 * Gives the WordReader base a stream for a file taken from one M-Files object version.
 * OpenFileForReading lists that version's files and picks the first whose name matches the given
 * name or wildcard. It logs the result and opens the chosen file through the vault's file
 * operations. It returns null when no file matches or the vault is unavailable.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.IO;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions;
using MFilesAPI.Extensions;
using Fenleno.VAF.Helpers.Helpers;
using Fenleno.WordIntegration.Core;

namespace Fenleno.WordIntegration.MFiles
{
    using NLog;

    public class WordMFilesReader : WordReader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set once by the constructor; supplies both the vault and the object version whose files
        /// are searched.
        /// </summary>
        private ObjVerEx SourceObject { get; set; }

        public WordMFilesReader(ObjVerEx sourceObject)
        {
            this.SourceObject = sourceObject;
        }

        protected override Stream OpenFileForReading(string filenameOrWildcard)
        {
            // The null-conditional chain yields null if the vault, its file operations or the file
            // list is missing. Otherwise the first file, in the order the vault returns them, that
            // matches the single pattern is chosen.
            var fileToDownload = this.SourceObject
                ?.Vault
                ?.ObjectFileOperations
                ?.GetFiles(this.SourceObject.ObjVer)
                ?.Cast<ObjectFile>()
                .FirstOrDefault(f => ObjectHelpers.FilenameMatchesWildcard(this.SourceObject, f, new[] { filenameOrWildcard }));

            if (fileToDownload == null)
            {
                Logger.Debug("No file matching wildcard {FileNameWildcard} was found on object {Obj}, version {ObjVer}", 
                    filenameOrWildcard, 
                    SourceObject.TryGetObjIDString(), 
                    SourceObject.TryGetObjVerString());
                // A missing file is reported by returning null, not by throwing.
                return null;
            }

            Logger.Trace("Word file {File}, found on object {Obj}, version {ObjVer}, will be opened for reading",
                fileToDownload.GetNameForFileSystem(),
                SourceObject.TryGetObjIDString(),
                SourceObject.TryGetObjVerString());

            // The file is opened with the source object's own vault, and the result is null if
            // that vault is null.
            return this.SourceObject.Vault?.ObjectFileOperations.OpenFileForReading(fileToDownload, SourceObject.Vault);
        }
    }
}
