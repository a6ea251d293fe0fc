/*
 * Imports files from the remote file system reached through the inherited Connection into an
 * M-Files vault, one object per identifier. Import works out a source path and an optional
 * filename prefix for each identifier from Settings. CreateOrUpdateObject then downloads the
 * matching files to a temporary directory, builds property values and runs duplicate detection,
 * and it either creates a new object or handles the duplicate. After that, an optional shortcut
 * file is written back to Folder and the source files may be deleted. GetFiles (list only) and
 * DownloadFiles (download) apply the same recursive selection rules, so the deletion list matches
 * what was imported.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Shortcuts;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;
using Fenleno.ExtensionKit.Modules.DataTransfer.DuplicateDetection;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import
{
    /// <summary>
    /// Folder, Settings, Connection and Delete come from FileTransferBase, which receives the
    /// folder and the FileImportSettings in the constructor.
    /// </summary>
    public class FileImporter : FileTransferBase<FileImportSettings>, IImporter
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly MFIdentifier type;
        private MFIdentifier @class;

        /// <summary>
        /// Only the object type, class and folder are required. With duplicateDetectionSettings
        /// left null, GetOriginalOfDuplicate is never called, so every import creates a new object.
        /// </summary>
        public FileImporter(MFIdentifier type, MFIdentifier @class, string folder,
            FileImportSettings fileTransportSettings = null,
            DuplicateDetectionSettings duplicateDetectionSettings = null,
            IEnumerable<ImportedObjectFileAttributeProperty> importedObjectFileAttributeProperties = null,
            IEnumerable<StaticPropertySetter> importedObjectStaticProperties = null) : base(folder, fileTransportSettings)
        {
            this.type = type;
            this.@class = @class;
            
            DuplicateDetectionSettings = duplicateDetectionSettings;
            ImportedObjectFileAttributeProperties = importedObjectFileAttributeProperties;
            ImportedObjectStaticProperties = importedObjectStaticProperties;
        }

        public MFIdentifier Type => type;
        public MFIdentifier Class => @class;

        public DuplicateDetectionSettings DuplicateDetectionSettings { get; set; }
        public IEnumerable<ImportedObjectFileAttributeProperty> ImportedObjectFileAttributeProperties { get; set; }
        public IEnumerable<StaticPropertySetter> ImportedObjectStaticProperties { get; set; }

        /// <summary>
        /// Wraps the single identifier in a list, so the result has the same meaning as the list
        /// overload.
        /// </summary>
        public bool Import(Vault vault, string identifier)
        {
            return Import(vault, new List<string>() { identifier });
        }

        /// <summary>
        /// Returns true if at least one identifier was imported. It returns false for a null or
        /// empty list, or when every identifier failed. Each identifier's failure is logged as a
        /// warning and does not stop the loop.
        /// </summary>
        public bool Import(Vault vault, IEnumerable<string> identifiers)
        {
            var identifiersList = identifiers?.ToList();
            if(identifiersList == null || !identifiersList.Any())
            {
                return false;
            }

            var success = false;

            foreach(var identifier in identifiersList)
            {
                try
                {
                    // In a Hierarchy structure each identifier has its own subfolder: Folder "in"
                    // and identifier "42" give the combination of "in" and "42". In any other
                    // structure all identifiers read from Folder itself.
                    var importPath = Settings?.FolderStructure == DataTransferFolderStructure.Hierarchy
                        ? Connection.CombinePaths(Folder, identifier)
                        : Folder;

                    Logger.Trace("Using path {ImportPath} for import of item {ImportItem}.", importPath, identifier);

                    // The identifier becomes a filename prefix only outside Hierarchy, and only
                    // when a regex other than ".*" is configured. Otherwise prefix stays null and
                    // the unprefixed walk is used; in a Flat structure that walk matches files
                    // whose name without extension equals the identifier.
                    var prefix = Settings?.FolderStructure != DataTransferFolderStructure.Hierarchy &&
                        !string.IsNullOrWhiteSpace(Settings?.ImportRegexExpression) &&
                        Settings?.ImportRegexExpression != ".*"
                        ? identifier
                        : null;

                    Logger.Trace("Using prefix {ImportPrefix} for import of item {ImportItem}.", prefix, identifier);
                    
                    // Any exception here goes straight to the catch, so neither the shortcut nor
                    // the deletion happens for this identifier.
                    var obj = CreateOrUpdateObject(
                        vault,
                        importPath,
                        identifier,
                        prefix,
                        Settings.PrefixFileNameSeparator,
                        Settings.ImportAs);

                    // The deletion list is built only after the object exists. It uses the same
                    // path, prefix and separator as the download, so it selects the same remote
                    // files.
                    var filesToDelete = (Settings?.DeleteAfterImport ?? false)
                        ? GetFiles(importPath, identifier, prefix, Settings?.PrefixFileNameSeparator)
                        : null;

                    // The shortcut is named after the identifier. If it fails, the ImportException
                    // reaches the catch, and both deletion and success are skipped for this
                    // identifier.
                    if(Settings?.CreateShortcut ?? false)
                    {
                        CreateShortcut(identifier, obj);
                    }

                    // Deletion runs last, so a failure in object creation or in the shortcut
                    // leaves the source files in place. The files are listed again before the
                    // shortcut is written, instead of reusing the download list.
                    if(Settings?.DeleteAfterImport ?? false)
                    {
                        DeleteAfterImport(filesToDelete);
                    }

                    // Set only after every step for this identifier has finished. A later
                    // identifier's failure does not reset it.
                    success = true;

                    Logger.Trace("Imported file {ImportFile} to M-Files as object {Obj}, version {ObjVer}.",
                        identifier, obj?.TryGetObjIDString(), obj?.TryGetObjVerString());
                }
                catch(Exception ex)
                {
                    Logger.Warn(ex, "Error importing file {ImportFile} to M-Files.", identifier);
                }
            }

            return success;
        }

        /// <summary>
        /// Accepts null as an empty list. Each path goes to the inherited Delete, and an exception
        /// stops the remaining deletions and propagates to Import's catch.
        /// </summary>
        private void DeleteAfterImport(IEnumerable<string> files)
        {
            foreach(var file in files ?? new List<string>())
            {
                Delete(file);
            }
        }

        /// <summary>
        /// Returns the full path of the written shortcut. Every failure, including the argument
        /// checks, is rethrown as one ImportException "Error creating shortcut." with the cause as
        /// its inner exception.
        /// </summary>
        private string CreateShortcut(string fileName, ObjVerEx obj)
        {
            try
            {
                if(fileName == null)
                {
                    throw new ArgumentNullException(nameof(fileName), "Filename is not set.");
                }

                if(obj == null)
                {
                    throw new ArgumentNullException(nameof(obj), "Object not set.");
                }

                // GetObjectUrl throws an ImportException when no link target platform is
                // configured, and the catch below wraps that exception.
                var url = GetObjectUrl(obj);

                if(Settings == null)
                {
                    throw new ImportException("Shortcut not configured.");
                }

                var shortcut = ShortcutFactory.GetShortcut(obj, Settings.ShortcutType);

                if(shortcut == null)
                {
                    throw new ImportException("Invalid shortcut configured.");
                }

                // The shortcut's extension is the lower-cased name of the configured ShortcutType
                // value, and it replaces the identifier's own extension.
                var shortcutFileName = fileName.ChangeExtension(Settings.ShortcutType.ToString().ToLower());

                if(string.IsNullOrWhiteSpace(shortcutFileName))
                {
                    throw new ImportException("Shortcut cannot be created. Title empty.");
                }

                Logger.Trace("Shortcut {ShortcutTitle} will be created.", shortcutFileName);

                if(string.IsNullOrWhiteSpace(Folder))
                {
                    throw new ImportException("Shortcut cannot be created. Folder not set.");
                }

                // The shortcut is placed directly in Folder, not in the identifier's subfolder
                // that a Hierarchy import reads from.
                var shortcutPath = Path.Combine(Folder, shortcutFileName);

                var shortcutValue = shortcut.CreateShortcut(url);

                // If Connection is null, nothing is written, but the path is still returned.
                Connection?.CreateFile(shortcutPath, shortcutValue, true);

                return shortcutPath;
            }
            catch(Exception ex)
            {
                throw new ImportException("Error creating shortcut.", ex);
            }
        }

        /// <summary>
        /// Public, so a URL can also be built outside shortcut creation. Without a configured
        /// ShortcutLinkTargetPlatform it throws instead of returning a partial URL.
        /// </summary>
        public string GetObjectUrl(ObjVerEx obj)
        {
            if(Settings?.ShortcutLinkTargetPlatform == null)
            {
                throw new ImportException("Shortcut link target platform not configured.");
            }

            return UrlHelper.GetObjectUrl(obj,
                Settings.ShortcutLinkTargetPlatform,
                false,
                Settings.ShortcutLinkAction);
        }

        /// <summary>
        /// Steps run in this order: validate, set class and title, download, decide single-file
        /// mode, set properties, check duplicates, then create or update. The vault call runs
        /// inside the using block, so the downloaded temporary files still exist when the vault
        /// reads them.
        /// </summary>
        private ObjVerEx CreateOrUpdateObject(Vault vault, string path, string identifier, string prefix,
            string filenamePrefixSeparator, ImportAsType importAs)
        {
            if(vault?.ObjectOperations == null)
            {
                throw new ImportException("Invalid vault reference.");
            }

            // Type must have a resolved, non-negative ID. That ID is passed as the object type to
            // CreateNewObjectExQuick and is used as the key for the per-type duplicate settings.
            // Class needs an available ID but has no sign check.
            if(Type == null || Type.IsEmpty || !Type.IsIDAvailable || Type.ID < 0)
            {
                throw new ImportException("Object type for import not configured.");
            }

            if(Class == null || Class.IsEmpty || !Class.IsIDAvailable)
            {
                throw new ImportException("Object class for import not configured.");
            }

            var builder = new MFPropertyValuesBuilder(vault);
            builder.SetClass(Class);
            // The title is derived here from the path and identifier before any file is
            // downloaded. In single-file mode it is set again further down from the file's own
            // title.
            builder.SetImportedFileTitle(Class, Connection, path, identifier);

            using(var tmpFiles = new UniqueTmpFileDownloadLocation())
            {
                // The temporary directory and everything downloaded into it are removed when the
                // using block disposes it, including on exceptions.
                tmpFiles.CleanDirectoryOnDisposal = true;

                var files = DownloadFiles(tmpFiles, path, identifier, prefix, filenamePrefixSeparator)
                    ?.ToList() ?? new List<SourceObjectFileClassExt>();

                // Converts the downloaded files into the source-file collection for the vault
                // call. The extended list is kept for the title and the file-attribute properties.
                var sfs = files.ToSourceFiles();

                // Single-file mode needs all three conditions. One file, a Document type and
                // ImportAs SingleFileDocument give true. Zero files, two files, or any other
                // object type give false.
                var sfd = files.Count == 1 &&
                    Type?.ID == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument &&
                    importAs == ImportAsType.SingleFileDocument;

                if(sfd)
                {
                    builder.SetTitle(files.Single().Title);
                }

                builder.SetFileAttributeProperties(this, files, vault, Connection, path, identifier);
                builder.SetStaticFileProperties(this, vault);

                // Duplicate detection searches with the fully built property values. Without
                // settings the result is null, and a new object is created.
                var duplicateObject =
                    DuplicateDetectionSettings?.GetOriginalOfDuplicate(Type?.ID ?? -1, builder);

                if(duplicateObject == null)
                {
                    // The single-file flag goes into the property values only on this new-object
                    // path.
                    builder.SetSFD(sfd);

                    return CreateNewObject(vault, builder, sfs, sfd);
                }

                // AppendAndReplace is used when Settings is null.
                return UpdateDuplicate(vault, path, duplicateObject, builder, sfs, sfd, 
                    Settings?.FileUpdateBehavior ?? FileUpdateBehavior.AppendAndReplace);
            }
        }

        /// <summary>
        /// Chooses the outcome from the duplicate behavior configured for the importer's object
        /// type. It returns the object that represents this import.
        /// </summary>
        private ObjVerEx UpdateDuplicate(Vault vault, string path,
            ObjVerEx duplicate, MFPropertyValuesBuilder builder, SourceObjectFilesClass sfs, bool sfd,
            FileUpdateBehavior fileUpdateBehavior)
        {
            if(duplicate?.ObjVer == null)
            {
                throw new ImportException("Duplicate object cannot be updated since it does not exist.");
            }

            // The per-type settings are looked up by Type.ID. When there is no entry, behavior is
            // null and falls to the default branch, which throws.
            var duplicateSettings =
                Type != null && DuplicateDetectionSettings != null && 
                (DuplicateDetectionSettings.Settings?.ContainsKey(Type.ID) ?? false)
                ? DuplicateDetectionSettings.Settings[Type.ID]
                : null;

            var behavior = duplicateSettings?.Behavior;

            switch(behavior)
            {
                // Skip returns the existing object unchanged. Import still counts this as success,
                // and it can still write a shortcut to that object and delete the source files.
                case DuplicateObjectBehavior.Skip:
                    Logger.Trace("Skipping import for file {ImportFile}, because it is a duplicate of object {DuplicateOriginalObject}.",
                        path, duplicate.ObjVer?.TryGetObjVerString());
                    return duplicate;
                case DuplicateObjectBehavior.Overwrite:
                    Logger.Trace("Updating object {DuplicateOriginalObject} from {ImportFile}.",
                        duplicate.ObjVer?.TryGetObjVerString(), path);
                    // The update uses the duplicate's own type and ID. fileUpdateBehavior defaults
                    // to AppendAndReplace when no Settings are present.
                    return ObjectHelpers.UpdateObject(vault, duplicate.Type, duplicate.ID, builder, sfs, fileUpdateBehavior);
                // CreateNew builds a separate object from the same values and files. SetSFD is not
                // applied to the builder on this path.
                case DuplicateObjectBehavior.CreateNew:
                    Logger.Trace("Importing object {ImportFile}, although it is a duplicate of object {DuplicateOriginalObject}.",
                        path, duplicate.ObjVer?.TryGetObjVerString());
                    return CreateNewObject(vault, builder, sfs, sfd);
                default:
                    throw new ImportException(string.Format("Unrecognized duplicate object behavior {0}",
                        duplicateSettings?.Behavior));
            }
        }

        /// <summary>
        /// Guards against a missing vault or missing property values, then creates the object from
        /// the configured Type and the prepared values and files.
        /// </summary>
        private ObjVerEx CreateNewObject(Vault vault, MFPropertyValuesBuilder builder, 
            SourceObjectFilesClass sfs, bool sfd)
        {
            if(vault?.ObjectOperations == null)
            {
                throw new ImportException("New object cannot be created. Invalid vault reference.");
            }

            if(builder?.Values == null)
            {
                throw new ImportException("New object cannot be created. Property values not set.");
            }

            // The source files must still exist locally at this point, which the caller's using
            // block ensures.
            var objVer = vault.ObjectOperations.CreateNewObjectExQuick(
                Type?.ID ?? -1,
                builder.Values,
                sfs,
                sfd,
                true,
                null);

            // Wraps the returned version together with the configured Type for logging, shortcut
            // creation and the caller.
            return new ObjVerEx(vault, Type, objVer, 1);
        }

        /// <summary>
        /// Lists remote paths without downloading them, using the same prefixed or unprefixed rule
        /// as DownloadFiles.
        /// </summary>
        private IEnumerable<string> GetFiles(string path, string identifier, string prefix = null, string filenamePrefixSeparator = null)
        {
            var unprefixed = string.IsNullOrWhiteSpace(prefix);

            var filePaths = unprefixed
                ? GetUnPrefixedFiles(path, identifier)
                : GetPrefixedFiles(path, prefix, filenamePrefixSeparator);

            // Null entries are dropped. A missing path makes the walk return null, which becomes
            // an empty list, so nothing is deleted.
            var files = filePaths?.Where(f => f != null).ToList() ?? new List<string>();

            Logger.Trace("Found {FilesCnt} files from {ImportPath}, matching identifier {ImportIdentifier} and with prefix {ImportPrefix} and separator {ImportFilenamePrefixSeparator}: {Files}",
                files.Count(), path, identifier, prefix, filenamePrefixSeparator, files);

            return files;
        }

        /// <summary>
        /// Downloads into the temporary directory. A blank prefix selects the unprefixed walk, and
        /// null items or null results become an empty list.
        /// </summary>
        private IEnumerable<SourceObjectFileClassExt> DownloadFiles(UniqueTmpFileDownloadLocation downloadLocation,
            string path, string identifier, string prefix = null, string filenamePrefixSeparator = null)
        {
            var unprefixed = string.IsNullOrWhiteSpace(prefix);

            var files = (unprefixed
                ? DownloadUnPrefixedFiles(path, identifier, downloadLocation?.Directory?.FullName)
                : DownloadPrefixedFiles(path, prefix, filenamePrefixSeparator, downloadLocation?.Directory?.FullName))
                ?.Where(f => f != null)?.ToList() ?? new List<SourceObjectFileClassExt>();

            Logger.Trace("Downloaded {FilesCnt} files from {ImportPath}, matching identifier {ImportIdentifier} and with prefix {ImportPrefix} and separator {ImportFilenamePrefixSeparator}: {Files}",
                files.Count(), path, identifier, prefix, filenamePrefixSeparator, files.Select(f => f?.Title));

            return files;
        }

        /// <summary>
        /// Walks recursively: a directory contributes the results of all its children, a missing
        /// path yields null, and an existing file yields itself if it passes the name check.
        /// </summary>
        private IEnumerable<string> GetUnPrefixedFiles(string remotePath, string identifier)
        {
            if(Connection == null)
            {
                throw new ImportException("Unable to get files. Connection to file system not set.");
            }

            if(Connection.DirectoryExists(remotePath))
            {
                var filesList = new List<string>();

                foreach(var path in Connection
                    .GetDirectoryFilesAndSubdirectories(remotePath) ?? new List<string>())
                {
                    foreach (var file in GetUnPrefixedFiles(path, identifier) ?? new List<string>())
                    {
                        if(file != null)
                        {
                            filesList.Add(file);
                        }
                    }
                }

                return filesList;
            }

            if(!Connection.FileExists(remotePath))
            {
                return null;
            }

            var filename = Connection.GetFileNameWithoutExtension(remotePath);

            // In a Flat structure, identifier "invoice42" accepts "invoice42.pdf" and rejects
            // "invoice43.pdf". In a Hierarchy structure every file under the identifier's folder
            // is accepted.
            if(Settings?.FolderStructure == DataTransferFolderStructure.Flat && filename != identifier)
            {
                return null;
            }

            return new[] { remotePath };
        }

        /// <summary>
        /// Mirrors GetUnPrefixedFiles, but downloads each accepted file and returns it as a
        /// source-file entry.
        /// </summary>
        private IEnumerable<SourceObjectFileClassExt> DownloadUnPrefixedFiles(string remotePath, string identifier, string downloadLocation)
        {
            if(Connection == null)
            {
                throw new ImportException("Unable to get files. Connection to file system not set.");
            }

            // A null download location falls back to the current working directory.
            if(downloadLocation == null)
            {
                downloadLocation = ".";
            }

            if(Connection.DirectoryExists(remotePath))
            {
                var filesList = new List<SourceObjectFileClassExt>();

                foreach(var path in Connection
                    .GetDirectoryFilesAndSubdirectories(remotePath) ?? new List<string>())
                {
                    // Before recursing, a local subdirectory is created from
                    // Connection.GetDirectoryName of each child.
                    var fileDownloadLocation = Path.Combine(downloadLocation,
                        Connection?.GetDirectoryName(path) ?? string.Empty);

                    Directory.CreateDirectory(fileDownloadLocation);

                    foreach(var file in DownloadUnPrefixedFiles(path, identifier, fileDownloadLocation) ?? new List<SourceObjectFileClassExt>())
                    {
                        if(file != null)
                        {
                            filesList.Add(file);
                        }
                    }
                }

                return filesList;
            }

            if(!Connection.FileExists(remotePath))
            {
                return null;
            }

            var filename = Connection.GetFileNameWithoutExtension(remotePath);

            if (Settings?.FolderStructure == DataTransferFolderStructure.Flat && filename != identifier)
            {
                return null;
            }

            // The local file keeps the remote name without extension as its title.
            return DownloadFileAsSourceObjectFile(remotePath, downloadLocation, filename);
        }
        
        /// <summary>
        /// Calls GetPrefixedFilesFromDirectory for directories, which calls back into this method
        /// for each child, so nested folders are searched to any depth.
        /// </summary>
        private IEnumerable<string> GetPrefixedFiles(string remotePath, string prefix, string fileNamePrefixSeparator)
        {
            if(Connection == null)
            {
                throw new ImportException("Unable to get files. Connection to file system not set.");
            }

            if(string.IsNullOrWhiteSpace(prefix))
            {
                throw new ImportException("Import prefix not set.");
            }

            if(Connection.DirectoryExists(remotePath))
            {
                return GetPrefixedFilesFromDirectory(remotePath, prefix, fileNamePrefixSeparator);
            }

            if(!Connection.FileExists(remotePath))
            {
                return null;
            }

            var title = string.Empty;

            if(!TryGetTitle(remotePath, prefix, fileNamePrefixSeparator, out title))
            {
                return null;
            }

            return new[] { remotePath };
        }

        private IEnumerable<string> GetPrefixedFilesFromDirectory(string remotePath, string prefix, string fileNamePrefixSeparator)
        {
            var files = new List<string>();

            foreach(var dir in Connection?.GetDirectoryFilesAndSubdirectories(remotePath) ?? new List<string>())
            {
                foreach(var filename in GetPrefixedFiles(dir, prefix, fileNamePrefixSeparator) ?? new List<string>())
                {
                    if(filename != null)
                    {
                        files.Add(filename);
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// Needs no FileExists check of its own, because TryGetTitle rejects paths that are not
        /// existing files.
        /// </summary>
        private IEnumerable<SourceObjectFileClassExt> DownloadPrefixedFiles(string remotePath, string prefix, string fileNamePrefixSeparator, string downloadLocation)
        {
            if(Connection == null)
            {
                throw new ImportException("Unable to get files. Connection to file system not set.");
            }

            if(string.IsNullOrWhiteSpace(prefix))
            {
                throw new ImportException("Import prefix not set.");
            }

            if (downloadLocation == null)
            {
                downloadLocation = ".";
            }

            if(Connection.DirectoryExists(remotePath))
            {
                return DownloadPrefixedFilesFromDirectory(remotePath, prefix, fileNamePrefixSeparator, downloadLocation);
            }

            var title = string.Empty;

            if(!TryGetTitle(remotePath, prefix, fileNamePrefixSeparator, out title))
            {
                return null;
            }

            return DownloadFileAsSourceObjectFile(remotePath, downloadLocation, title);
        }

        /// <summary>
        /// Strips the prefix and separator from the file name. With prefix "A17" and separator "_",
        /// the file "A17_report.pdf" gives "report". "A17report.pdf" does not match, and "A17_.pdf"
        /// leaves an empty title; both return false. A null separator makes the prefix alone the
        /// required start.
        /// </summary>
        private bool TryGetTitle(string remotePath, string prefix, string fileNamePrefixSeparator, out string title)
        {
            title = null;

            if(Connection == null || !Connection?.FileExists(remotePath) == true)
            {
                return false;
            }

            title = Connection.GetFileNameWithoutExtension(remotePath);

            if(string.IsNullOrWhiteSpace(title))
            {
                return false;
            }

            if(!title.StartsWith(prefix + fileNamePrefixSeparator))
            {
                Logger.Trace("Title {ImportTitle} does not start with {ImportPrefixAndSeparator}", title, prefix + fileNamePrefixSeparator);

                return false;
            }

            title = title.Substring((prefix + fileNamePrefixSeparator).Length);

            if(string.IsNullOrWhiteSpace(title))
            {
                Logger.Trace("Title is empty after removal of import prefix and separator.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Each child gets its own local subdirectory before the recursive download, and null
        /// entries are skipped.
        /// </summary>
        private IEnumerable<SourceObjectFileClassExt> DownloadPrefixedFilesFromDirectory(string remotePath, string prefix, string fileNamePrefixSeparator, string downloadLocation)
        {
            var files = new List<SourceObjectFileClassExt>();

            foreach(var dir in Connection?.GetDirectoryFilesAndSubdirectories(remotePath) ?? new List<string>())
            {
                var fileDownloadLocation = Path.Combine(downloadLocation,
                    Connection?.GetDirectoryName(dir) ?? string.Empty);

                Directory.CreateDirectory(fileDownloadLocation);

                var downloadedFiles = DownloadPrefixedFiles(dir, prefix, fileNamePrefixSeparator, fileDownloadLocation)
                    ?? new List<SourceObjectFileClassExt>();

                files.AddRange(downloadedFiles.Where(file => file != null));
            }

            return files;
        }

        /// <summary>
        /// Returns a one-element sequence, or null when the path or download location is blank, the
        /// sanitized name is empty, or reading returns null.
        /// </summary>
        private IEnumerable<SourceObjectFileClassExt> DownloadFileAsSourceObjectFile(string remotePath, string downloadLocation, string title)
        {
            if(string.IsNullOrWhiteSpace(remotePath))
            {
                return null;
            }

            if(string.IsNullOrWhiteSpace(downloadLocation))
            {
                Logger.Warn("Cannot download file from remote path {RemotePath}. Download location not set.", remotePath);

                return null;
            }

            // The extension is stored without its leading dot, and the local name is the title
            // plus that extension, passed through ToValidFileName.
            var extension = Connection?.GetExtension(remotePath)?.TrimStart('.');
            var filename = $"{title}.{extension}".ToValidFileName();

            if(string.IsNullOrWhiteSpace(filename))
            {
                Logger.Trace("Filename is empty after conversion to valid filename.");

                return null;
            }

            // Reads the whole remote file into memory before writing it locally.
            var file = Connection?.ReadAllBytes(remotePath);

            if(file == null)
            {
                Logger.Warn("Cannot download file from remote path {RemotePath}. File is empty.", remotePath);

                return null;
            }

            var localFilePath = Path.Combine(downloadLocation, filename);

            Logger.Trace("Downloaded file {Filename} from remote path {RemotePath} to {DownloadLocation}.",
                filename, remotePath, downloadLocation);

            // File.WriteAllBytes replaces any existing local file with the same name.
            File.WriteAllBytes(localFilePath, file);

            // The entry keeps both the local path used for the vault upload and the remote path it
            // came from.
            return new[] { new SourceObjectFileClassExt()
            {
                Title = title,
                Extension = extension,
                SourceFilePath = localFilePath,
                RemoteFilePath = remotePath
            } };
        }
    }
}
