/*
 * Imports files from a folder, read through a FileSystemConnection, into M-Files objects. Callers
 * list candidates with GetFilesForImport and pass them to Import. For each path a property builder
 * is filled with class, title, attribute and static properties, while the file is downloaded into
 * a temporary directory that is removed on disposal. The file is optionally encrypted, then a new
 * object is created or a detected duplicate is handled. After that, an optional shortcut is
 * written and the source is optionally deleted. A failure on one path is logged and does not stop
 * the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.FileTransfer;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import.Attributes;
using Fenleno.ExtensionKit.Modules.DataTransfer.DuplicateDetection;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import.EncryptFiles;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import.ImportSettings;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import.Extensions;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Logging;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.Importers
{
    /// <summary>
    /// Imports a file or a folder of files to M-Files.
    /// </summary>
   public class SimpleFileImporter: ISimpleImporter 
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only folder is checked here; type and class are validated at import time. Settings falls
        /// back to a new FileImportSettings, but the connection receives the raw
        /// fileTransportSettings argument, which may be null.
        /// </summary>
        public SimpleFileImporter(MFIdentifier type, MFIdentifier @class, string folder, FileImportSettings fileTransportSettings = null, DuplicateDetectionSettings duplicateDetectionSettings = null, IEnumerable<ImportedObjectFileSimpleAttributeProperty> importedObjectFileAttributeProperties = null, IEnumerable<StaticPropertySetter> importedObjectStaticProperties = null)
        {
            Type = type;
            Class = @class;
            Folder = folder ?? throw new ArgumentNullException(nameof(folder), "Folder not set.");
            Settings = fileTransportSettings ?? new FileImportSettings();
            Connection = new FileSystemConnection(folder, fileTransportSettings);
            DuplicateDetectionSettings = duplicateDetectionSettings;
            ImportedObjectFileAttributeProperties = importedObjectFileAttributeProperties;
            ImportedObjectStaticProperties = importedObjectStaticProperties;
        }

        public MFIdentifier Type { get; }
        public MFIdentifier Class { get; }

        public DuplicateDetectionSettings DuplicateDetectionSettings { get; set; }

        public IEnumerable<ImportedObjectFileSimpleAttributeProperty> ImportedObjectFileAttributeProperties { get; set; }
        public IEnumerable<StaticPropertySetter> ImportedObjectStaticProperties { get; set; }

        protected FileSystemConnection Connection { get; }

        protected string Folder { get; }

        public FileImportSettings Settings { get; }

        /// <summary>
        /// When the folder has no files this returns an empty HashSet; otherwise it returns a list
        /// of what the connection reported.
        /// </summary>
        public IEnumerable<string> GetFilesForImport()
        {
            if (string.IsNullOrWhiteSpace(Folder))
            {
                throw new FileTransferException("Folder not set.");
            }

            if (Connection == null)
            {
                throw new FileTransferException("Connection not initialized.");
            }

            var files = Connection.GetDirectoryFiles(Folder)?.ToList();
            if (files == null || !files.Any())
            {
                Log.Trace("No files found for import in folder {Folder}", Folder);
                return new HashSet<string>();
            }

            return files;
        }

        /// <summary>
        /// Returns the last warning text and whether any path finished every step. A null or empty
        /// list gives ("", false) without touching the vault.
        /// </summary>
        public (string, bool) Import(Vault vault, IEnumerable<string> filePaths)
        {
            string warning = string.Empty;

            if (Connection == null)
            {
                throw new FileTransferException("Connection not initialized.");
            }

            var paths = filePaths?.ToList();
            if (paths == null || !paths.Any())
            {
                return (warning, false);
            }

            bool anyCreated = false;
            // This flag turns true after the first successful create or update and stays true for
            // the remaining paths. While it is true, the catch records failures in warning,
            // keeping only the last message, besides logging them.
            bool anyOperationExecuted = false;
            foreach (var path in paths)
            {
                try
                {
                    Log.Debug("Using path {ImportPath} for import of item {ImportItem}.", Folder, path);

                    // ImportAs defaults to SingleFileDocument when it is not configured.
                    ObjVerEx obj = CreateOrUpdateObject(vault, path, Connection.GetFileName(path),
                         Settings?.ImportAs ?? ImportAsType.SingleFileDocument);
                    anyOperationExecuted = true;

                    if (Settings?.CreateShortcut ?? false)
                    {
                        // The shortcut goes into Folder, and its name is derived from the source
                        // path.
                        Connection.CreateShortcut(Folder, path, obj, Settings?.ShortcutType, Settings?.ShortcutLinkTargetPlatform, Settings?.ShortcutLinkAction);
                    }

                    if (Settings?.DeleteAfterImport ?? false)
                    {
                        // Deletion runs only after shortcut creation, if configured, succeeded.
                        Connection.Delete(path, false);
                    }

                    // This is set only after all post-import steps succeed for this path.
                    anyCreated = true;
                    Log.Debug("Imported file {ImportFile} to M-Files as object {Obj}, version {ObjVer}.", path, obj?.TryGetObjIDString(), obj?.TryGetObjVerString());
                }
                catch(Exception ex)
                {
                    if (anyOperationExecuted)
                    {
                        // the import succeeded, but operations on file (e.g. delete) didn't succeed
                        warning = $"File imported successfully, but encountered an error during post-import path operation: {ex.ToString()}";
                        
                        Log.Warn(ex, "File {ImportFile} imported successfully, but encountered an error during post-import path operation.", path);
                    }
                    else
                    {
                        Log.Warn(ex, "Error importing file {ImportFile} to M-Files.", path);
                    }
                }
            }

            return (warning, anyCreated);
        }

        public (string, bool) Import(Vault vault, string filePath)
        {
            return Import(vault, new List<string> { filePath });
        }

        /// <summary>
        /// The type must have a non-negative ID; the class only needs an available ID. The title
        /// set here is replaced by the downloaded file's title when the object is a single-file
        /// document.
        /// </summary>
        private ObjVerEx CreateOrUpdateObject(Vault vault, string path, string fileName, ImportAsType importAs)
        {
            if (vault?.ObjectOperations == null)
            {
                throw new ImportException("Invalid vault reference.");
            }

            if (Type == null || Type.IsEmpty || !Type.IsIDAvailable || Type.ID < 0)
            {
                throw new ImportException("Object type for import not configured.");
            }

            if (Class == null || Class.IsEmpty || !Class.IsIDAvailable)
            {
                throw new ImportException("Object class for import not configured.");
            }

            MFPropertyValuesBuilder builder = new MFPropertyValuesBuilder(vault);
            builder.SetClass(Class);

            // The file name without extension serves both as the title fallback and as the import
            // prefix for attribute values.
            string fileIdentifier = Connection?.GetFileNameWithoutExtension(fileName);
            builder.SetImportedFileTitle(Class, Connection, path, fileIdentifier);

            // The temporary directory lives until the object has been created or updated from the
            // files inside it.
            using (var downloadLocation = new UniqueTmpFileDownloadLocation { CleanDirectoryOnDisposal = true })
            {
                // This is null when the remote file is missing or cannot be read, and the null is
                // filtered out below.
                var file = DownloadFile(downloadLocation, path);

                // encrypt SF
                EncryptFile(file);

                List<SourceObjectFileClassExt> files = new List<SourceObjectFileClassExt>
                {
                    file
                }.Where(f => f != null).ToList();

                var sfs = files.ToSourceFiles();

                // A single-file document needs both the built-in Document type and
                // SingleFileDocument import. For example, the Document type with another ImportAs
                // value gives a multi-file object.
                bool sfd = Type?.ID == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument && importAs == ImportAsType.SingleFileDocument;

                if (sfd)
                {
                    builder.SetTitle(file.Title);
                }

                builder.SetFileAttributeProperties(ImportedObjectFileAttributeProperties, Settings?.PropertyErrorHandlingBehaviour, files, vault, Connection, path, fileIdentifier);
                builder.SetStaticFileProperties(ImportedObjectStaticProperties, Settings?.PropertyErrorHandlingBehaviour, vault);

                // The lookup runs on the fully filled builder, so the attribute and static
                // properties set above take part in matching.
                ObjVerEx duplicate = DuplicateDetectionSettings?.GetOriginalOfDuplicate(Type?.ID ?? -1, builder);
                if (duplicate == null)
                {
                    // The single-file flag is set on the builder only on the new-object path.
                    builder.SetSFD(sfd);
                    return vault.CreateNewObject(Type, builder, sfs, sfd);
                }

                // When not configured, the file update behavior defaults to
                // AlwaysAddNewFileVersion.
                return vault.UpdateDuplicate(Type, DuplicateDetectionSettings, path, duplicate, builder, sfs, sfd, Settings?.FileUpdateBehavior ?? FileUpdateBehavior.AlwaysAddNewFileVersion);

            }
        }

        /// <summary>
        /// Nothing happens unless encryption is configured. The encryptor is chosen by file
        /// extension, and when none is returned the file is left as is.
        /// </summary>
        private void EncryptFile(SourceObjectFileClassExt file)
        {
            if (Settings?.FileEncryption == null)
            {
                return;
            }

            IFileEncryptor encryptor = FileEncryptorFactory.GetEncryptor(file.Extension);
            encryptor?.EncryptFile(file.SourceFilePath, Settings.FileEncryption);
        }

        /// <summary>
        /// Returns null for a remote file that does not exist. The local name is the remote file
        /// name.
        /// </summary>
        private SourceObjectFileClassExt DownloadFile(UniqueTmpFileDownloadLocation downloadLocation, string remotePath)
        {
            if (!Connection.FileExists(remotePath))
            {
                return null;
            }

            var filename = Connection.GetFileName(remotePath);
            return DownloadFileAsSourceObjectFile(remotePath, downloadLocation.Directory.FullName, filename);
        }

        /// <summary>
        /// Returns null when the remote path is blank, the download location is unset or the read
        /// returns null. An existing local file with the same name is overwritten by
        /// File.WriteAllBytes.
        /// </summary>
        private SourceObjectFileClassExt DownloadFileAsSourceObjectFile(string remotePath, string downloadLocation, string filename)
        {
            if (string.IsNullOrWhiteSpace(remotePath))
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(downloadLocation))
            {
                Log.Warn("Cannot download file from remote path {RemotePath}. Download location not set.", remotePath);
                return null;
            }

            byte[] fileBytes = Connection?.ReadAllBytes(remotePath);
            if (fileBytes == null)
            {
                Log.Warn("Cannot download file from remote path {RemotePath}. File is empty.", remotePath);
                return null;
            }

            // The size is logged in whole kilobytes by integer division, for example 1500 bytes
            // shows as 1.
            Log.Debug("Downloaded file {Filename} from remote path {RemotePath}. Size {FileSizeKb} kb.", filename, remotePath, (fileBytes.Length / 1024L));

            string sourceFilePath = Path.Combine(downloadLocation, filename);
            Log.Debug("Saving file {Filename} from remote path {RemotePath} to {DownloadLocation}.", filename, remotePath, downloadLocation);
            File.WriteAllBytes(sourceFilePath, fileBytes);
            Log.Debug("Saved file {Filename} from remote path {RemotePath} to {DownloadLocation}.", filename, remotePath, downloadLocation);

            // The leading dot is trimmed from the extension, so ".pdf" becomes "pdf".
            // RemoteFilePath is kept so attribute properties can be read from the original
            // location.
            return new SourceObjectFileClassExt
            {
                Title = Connection.GetFileNameWithoutExtension(remotePath),
                Extension = Connection.GetExtension(remotePath).TrimStart('.'),
                SourceFilePath = sourceFilePath,
                RemoteFilePath = remotePath
            };
        }
    }
}
