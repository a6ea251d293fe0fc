/*
 * Imports files from a connected file system as objects of one configured type and class, one
 * object per identifier. For each identifier, Import picks the remote path and an optional file
 * name prefix from the settings. CreateOrUpdateObject then downloads the matching files into a
 * temporary folder, builds property values, and either creates an object or updates a detected
 * duplicate. A shortcut may then be written and the source files deleted. Two parallel recursive
 * walks find the files: the Get methods only list remote paths for deletion, while the Download
 * methods copy files locally and encrypt them when configured.
 */
using MFilesAPI;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import.Attributes;
using Fenleno.ExtensionKit.Modules.DataTransfer.DuplicateDetection;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import.EncryptFiles;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import.ImportSettings;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import.Extensions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.Importers
{
	public class FileImporter : FileTransferBase<FileImportSettings>, IImporter
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Type and class are fixed for the importer's lifetime. When duplicate detection settings
		/// are null, no duplicate is looked up, and the property setter collections are passed on
		/// unchanged.
		/// </summary>
		public FileImporter(
			MFIdentifier type,
			MFIdentifier @class,
			string folder,
			FileImportSettings fileTransportSettings = null,
			DuplicateDetectionSettings duplicateDetectionSettings = null,
			IEnumerable<ImportedObjectFileAttributeProperty> importedObjectFileAttributeProperties = null,
			IEnumerable<StaticPropertySetter> importedObjectStaticProperties = null)
			: base(folder, fileTransportSettings)
		{
			Type = type;
			Class = @class;
			DuplicateDetectionSettings = duplicateDetectionSettings;
			ImportedObjectFileAttributeProperties = importedObjectFileAttributeProperties;
			ImportedObjectStaticProperties = importedObjectStaticProperties;
		}

		public MFIdentifier Type { get; }
		public MFIdentifier Class { get; }
		public DuplicateDetectionSettings DuplicateDetectionSettings { get; set; }
		public IEnumerable<ImportedObjectFileAttributeProperty> ImportedObjectFileAttributeProperties { get; set; }
		public IEnumerable<StaticPropertySetter> ImportedObjectStaticProperties { get; set; }

		/// <summary>
		/// Wraps a single identifier in a list, so it goes through the same loop and result rules
		/// as a batch.
		/// </summary>
		public (string ImportExceptionOrEmptyString, bool AtLeastOneImportSuccessful) Import(Vault vault, string identifier) => Import(vault, new List<string> { identifier });

		/// <summary>
		/// Handles each identifier on its own: a failure is logged and the loop moves on. The
		/// returned string holds only the last post-import error, since each such error overwrites
		/// the previous one, while failures of the import itself are only logged. The flag turns
		/// true only for an identifier whose object, shortcut and deletion steps all completed.
		/// </summary>
		public (string ImportExceptionOrEmptyString, bool AtLeastOneImportSuccessful) Import(Vault vault, IEnumerable<string> identifiers)
		{
			string importExceptionOrEmptyString = string.Empty;
			var identifierList = identifiers?.ToList();
			// A null or empty list returns an empty string and false without touching the vault.
			if (identifierList == null || !identifierList.Any())
			{
				return (importExceptionOrEmptyString, false);
			}

			bool atLeastOneImportSuccessful = false;

			foreach (var identifier in identifierList)
			{
				bool importSucceeded = false;
				try
				{
					// Hierarchy mode treats each identifier as a subfolder of Folder, while flat
					// mode searches Folder itself.
					bool isHierarchy = Settings?.FolderStructure == DataTransferFolderStructure.Hierarchy;
					var importPath = isHierarchy ? Connection.CombinePaths(Folder, identifier) : Folder;
					Log.Debug("Using path {ImportPath} for import of item {ImportItem}.", importPath, identifier);
					// A prefix is used only in flat mode with a real filter expression. For
					// example, with an expression such as ^INV.* and identifier INV01, the prefix
					// is INV01. A blank expression or .* leaves it null, so files are matched by a
					// name equal to the identifier instead.
					var importPrefix = isHierarchy || string.IsNullOrWhiteSpace(Settings?.ImportRegexExpression)
						|| Settings?.ImportRegexExpression == ".*"
						? null
						: identifier;
					Log.Debug("Using prefix {ImportPrefix} for import of item {ImportItem}.", importPrefix, identifier);
					var objVerEx = CreateOrUpdateObject(
						vault,
						importPath,
						identifier,
						importPrefix,
						Settings.PrefixFileNameSeparator,
						Settings.ImportAs);

					// Set before the follow-up steps, so the catch block can tell an import
					// failure from a failure in shortcut or deletion handling.
					importSucceeded = true;

					var filesToDelete = (Settings?.DeleteAfterImport ?? false)
						? GetFiles(importPath, identifier, importPrefix, Settings?.PrefixFileNameSeparator)
						: null;

					if (Settings?.CreateShortcut ?? false)
					{
						// The shortcut goes to the configured root Folder even in hierarchy mode,
						// where the files were read from a subfolder.
						FileImporterExtensions.CreateShortcut(
							Connection, 
							Folder,
							identifier,
							objVerEx,
							Settings?.ShortcutType,
							Settings?.ShortcutLinkTargetPlatform,
							Settings?.ShortcutLinkAction);
					}

					// Deletion runs after the object is created, so a failed create never removes
					// source files; the files are listed before the shortcut is written.
					if (Settings?.DeleteAfterImport ?? false)
					{
						DeleteAfterImport(filesToDelete);
					}

					atLeastOneImportSuccessful = true;
					Log.Debug(
						"Imported file {ImportFile} to M-Files as object {Obj}, version {ObjVer}.",
						identifier,
						objVerEx?.TryGetObjIDString(),
						objVerEx?.TryGetObjVerString());
				}
				catch (Exception ex)
				{
					// if the file import itself succeeded, report the post-import error
					if (importSucceeded)
					{
						// The full exception text, stack trace included, goes into the returned
						// string.
						importExceptionOrEmptyString = $"File imported successfully, but encountered an error during post-import path operation: {ex.ToString()}";
						Log.Warn(ex, "File {ImportFile} imported successfully, but encountered an error during post-import path operation.", identifier);
					}
					else
					{
						Log.Warn(ex, "Error importing file {ImportFile} to M-Files.", identifier);
					}
				}
			}
			return (importExceptionOrEmptyString, atLeastOneImportSuccessful);
		}

		/// <summary>
		/// Deletes the files listed again with the same matching rules as the download, so only
		/// files that could have been imported are deleted.
		/// </summary>
		private void DeleteAfterImport(IEnumerable<string> files)
		{
			// A null list, as when deletion is off, deletes nothing. An exception from Delete
			// stops the loop and leaves the later files in place.
			foreach (var file in files ?? new List<string>())
			{
				Delete(file);
			}
		}

		/// <summary>
		/// Validates the vault, type and class, then builds property values from the class, the
		/// imported file title, file attributes and static setters before choosing between a new
		/// object and an update of a duplicate. All of this runs inside the using block of the
		/// temporary download folder. That folder and its files are removed on disposal, so the
		/// vault call must consume them before the method returns.
		/// </summary>
		private ObjVerEx CreateOrUpdateObject(
			Vault vault,
			string path,
			string identifier,
			string prefix,
			string filenamePrefixSeparator,
			ImportAsType importAs)
		{
			// Check vault reference and configured type and class
			if (vault?.ObjectOperations == null)
				throw new ImportException("Invalid vault reference.");
			// The type needs a resolved, non-negative ID, while the class needs only a resolved
			// ID.
			if (Type == null || Type.IsEmpty || !Type.IsIDAvailable || Type.ID < 0)
				throw new ImportException("Object type for import not configured.");
			if (Class == null || Class.IsEmpty || !Class.IsIDAvailable)
				throw new ImportException("Object class for import not configured.");
			var propertyValuesBuilder = new MFPropertyValuesBuilder(vault);
			propertyValuesBuilder.SetClass(Class);
			propertyValuesBuilder.SetImportedFileTitle((int)Class, Connection, path, identifier);

			using (var downloadLocation = new UniqueTmpFileDownloadLocation { CleanDirectoryOnDisposal = true })
			{
				var sourceFileExtensions = DownloadFiles(downloadLocation, path, identifier, prefix, filenamePrefixSeparator)?.ToList() ?? new List<SourceObjectFileClassExt>();
				var sourceFiles = sourceFileExtensions.ToSourceFiles();
				// Single-file document mode needs all three conditions: exactly one downloaded
				// file, the built-in Document type and the ImportAs setting. For example, two
				// matching files, or one file imported as another object type, give sfd false.
				bool sfd = sourceFileExtensions.Count == 1 && Type?.ID == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument && importAs == ImportAsType.SingleFileDocument;
				if (sfd)
				{
					// If only single file, set the import file name as title
					propertyValuesBuilder.SetTitle(sourceFileExtensions.Single().Title);
				}

				// Runs after the class and title are set and before duplicate detection, so the
				// duplicate lookup sees every property set here.
				propertyValuesBuilder.SetFileAttributeProperties(
					ImportedObjectFileAttributeProperties,
					Settings?.PropertyErrorHandlingBehaviour,
					sourceFileExtensions,
					vault,
					Connection,
					path,
					identifier);
				propertyValuesBuilder.SetStaticFileProperties(
					ImportedObjectStaticProperties,
					Settings?.PropertyErrorHandlingBehaviour,
					vault);

				// Update when duplicate
				var originalOfDuplicate = DuplicateDetectionSettings?.GetOriginalOfDuplicate(Type?.ID ?? -1, propertyValuesBuilder);
				if (originalOfDuplicate == null)
				{
					// New
					propertyValuesBuilder.SetSFD(sfd);
					// The SFD flag is written into the property values only on this path; the
					// duplicate path hands sfd to the update call instead.
					return FileImporterExtensions.CreateNewObject(vault, Type, propertyValuesBuilder, sourceFiles, sfd);
				}
				else
				{
					// Duplicate
					return FileImporterExtensions.UpdateDuplicate(
						vault,
						Type,
						DuplicateDetectionSettings,
						path,
						originalOfDuplicate,
						propertyValuesBuilder,
						sourceFiles,
						sfd,
						Settings?.FileUpdateBehavior ?? FileUpdateBehavior.CreateNewVersion);
				}
			}
		}

		/// <summary>
		/// Lists remote paths with the same branch choice as DownloadFiles: a blank prefix uses
		/// name-equals-identifier matching, otherwise prefix matching is used. The result is
		/// materialized with nulls removed, so the logged count and the caller's enumeration see
		/// the same list.
		/// </summary>
		private IEnumerable<string> GetFiles(string path, string identifier, string prefix = null, string filenamePrefixSeparator = null)
		{
			var files = string.IsNullOrWhiteSpace(prefix) 
				? GetUnPrefixedFiles(path, identifier) 
				: GetPrefixedFiles(path, prefix, filenamePrefixSeparator);
			
			files = files?.Where(f => f != null)?.ToList() ?? new List<string>();
			Log.Debug("Found {FilesCnt} files from {ImportPath}, matching identifier {ImportIdentifier} and with prefix {ImportPrefix} and separator {ImportFilenamePrefixSeparator}: {Files}",
				files.Count(),
				path,
				identifier,
				prefix,
				filenamePrefixSeparator,
				files);
			return files;
		}

		/// <summary>
		/// Same branch choice as GetFiles, but each matched file is copied into the temporary
		/// folder and returned as a source file record. A null temporary folder makes the download
		/// methods fall back to the current directory.
		/// </summary>
		private IEnumerable<SourceObjectFileClassExt> DownloadFiles(UniqueTmpFileDownloadLocation downloadLocation, string path, string identifier, string prefix = null, string filenamePrefixSeparator = null)
		{
			var files = string.IsNullOrWhiteSpace(prefix)
				? DownloadUnPrefixedFiles(path, identifier, downloadLocation?.Directory?.FullName) 
				: DownloadPrefixedFiles(path, prefix, filenamePrefixSeparator, downloadLocation?.Directory?.FullName);
			
			files = files?.Where(f => f != null)?.ToList() ?? new List<SourceObjectFileClassExt>();
			Log.Debug("Downloaded {FilesCnt} files from {ImportPath}, matching identifier {ImportIdentifier} and with prefix {ImportPrefix} and separator {ImportFilenamePrefixSeparator}: {Files}",
				files.Count(),
				path,
				identifier,
				prefix,
				filenamePrefixSeparator,
				files.Select(f => f?.Title));
			return files;
		}

		/// <summary>
		/// Walks the remote tree depth first. A directory returns the combined results of its
		/// entries, and a missing path returns nothing. A file is kept in hierarchy mode, or in
		/// flat mode only when its name without extension equals the identifier exactly, case
		/// included. For example, identifier A12 keeps A12.pdf and drops a12.pdf and A12_x.pdf.
		/// </summary>
		private IEnumerable<string> GetUnPrefixedFiles(string remotePath, string identifier)
		{
			if (Connection == null)
			{
				throw new ImportException("Unable to get files. Connection to file system not set.");
			}

			if (Connection.DirectoryExists(remotePath))
			{
				var remoteFilePaths = new List<string>();
				var filesAndSubdirectories = Connection.GetDirectoryFilesAndSubdirectories(remotePath) ?? new List<string>();
				foreach (var fileOrSubdirectory in filesAndSubdirectories)
				{
					var subFiles = GetUnPrefixedFiles(fileOrSubdirectory, identifier) ?? new List<string>();
					foreach (var subFile in subFiles)
					{
						if (subFile != null)
						{
							remoteFilePaths.Add(subFile);
						}
					}
				}

				return remoteFilePaths;
			}

			if (!Connection.FileExists(remotePath))
			{
				return Enumerable.Empty<string>();
			}

			var title = Connection.GetFileNameWithoutExtension(remotePath);
			if (Settings?.FolderStructure == DataTransferFolderStructure.Flat && title != identifier)
			{
				return Enumerable.Empty<string>();
			}

			return new List<string> { remotePath };
		}

		/// <summary>
		/// Mirrors GetUnPrefixedFiles but downloads each kept file. For every directory entry it
		/// creates a local folder under the current download location, named from the connection's
		/// directory name for that entry, so the local layout follows the remote one.
		/// </summary>
		private IEnumerable<SourceObjectFileClassExt> DownloadUnPrefixedFiles(string remotePath, string identifier, string downloadLocation)
		{
			if (Connection == null)
			{
				throw new ImportException("Unable to get files. Connection to file system not set.");
			}

			downloadLocation = downloadLocation ?? ".";
			if (Connection.DirectoryExists(remotePath))
			{
				var sourceFiles = new List<SourceObjectFileClassExt>();
				var filesAndSubdirectories = Connection.GetDirectoryFilesAndSubdirectories(remotePath) ?? new List<string>();
				foreach (var fileOrSubdirectory in filesAndSubdirectories)
				{
					var subDownloadLocation = Path.Combine(downloadLocation, Connection?.GetDirectoryName(fileOrSubdirectory) ?? string.Empty);
					Directory.CreateDirectory(subDownloadLocation);

					var files = DownloadUnPrefixedFiles(fileOrSubdirectory, identifier, subDownloadLocation)
						?? new List<SourceObjectFileClassExt>();
					// Files from subdirectories were already encrypted at their own level, so only
					// files found directly here go through AddFile, which encrypts them; without
					// this split a nested file would be encrypted twice.
					bool isSubdirectory = Connection.DirectoryExists(fileOrSubdirectory);
					foreach (var file in files)
					{
						if (isSubdirectory)
						{
							if (file != null)
							{
								sourceFiles.Add(file);
							}
						}
						else
						{
							AddFile(sourceFiles, file);
						}
					}
				}

				return sourceFiles;
			}

			if (!Connection.FileExists(remotePath))
			{
				return Enumerable.Empty<SourceObjectFileClassExt>();
			}

			var title = Connection.GetFileNameWithoutExtension(remotePath);
			if (Settings?.FolderStructure == DataTransferFolderStructure.Flat && title != identifier)
			{
				return Enumerable.Empty<SourceObjectFileClassExt>();
			}

			return DownloadFileAsSourceObjectFile(remotePath, downloadLocation, title);
		}

		/// <summary>
		/// Encrypts the local copy in place, using the encryptor for the file's extension. An
		/// extension with no encryptor leaves the file as downloaded. Settings must be non-null
		/// here, as it is dereferenced directly.
		/// </summary>
		private void AddFile(List<SourceObjectFileClassExt> result, SourceObjectFileClassExt file)
		{
			if (file != null)
			{
				var extension = file.Extension;
				if (Settings.FileEncryption != null)
				{
					var encryptor = FileEncryptorFactory.GetEncryptor(extension);
					encryptor?.EncryptFile(file.SourceFilePath, Settings.FileEncryption);
				}

				result.Add(file);
			}
		}

		/// <summary>
		/// Prefix counterpart of GetUnPrefixedFiles: directories recurse through
		/// GetPrefixedFilesFromDirectory, and a file is kept when TryGetTitle accepts its name.
		/// </summary>
		private IEnumerable<string> GetPrefixedFiles(string remotePath, string prefix, string fileNamePrefixSeparator)
		{
			if (Connection == null)
			{
				throw new ImportException("Unable to get files. Connection to file system not set.");
			}
			if (string.IsNullOrWhiteSpace(prefix))
			{
				throw new ImportException("Import prefix not set.");
			}

			if (Connection.DirectoryExists(remotePath))
			{
				return GetPrefixedFilesFromDirectory(remotePath, prefix, fileNamePrefixSeparator);
			}

			if (!Connection.FileExists(remotePath))
			{
				return Enumerable.Empty<string>();
			}

			if (TryGetTitle(remotePath, prefix, fileNamePrefixSeparator, out _))
			{
				return new List<string> { remotePath };

			}

			return Enumerable.Empty<string>();
		}

		/// <summary>
		/// Collects the non-null results of every entry, file or subdirectory, into one flat list.
		/// </summary>
		private IEnumerable<string> GetPrefixedFilesFromDirectory(string remotePath, string prefix, string fileNamePrefixSeparator)
		{
			var remoteFilePaths = new List<string>();
			var filesAndSubdirectories = Connection?.GetDirectoryFilesAndSubdirectories(remotePath) ?? new List<string>();
			foreach (var fileOrSubdirectory in filesAndSubdirectories)
			{
				var subFiles = GetPrefixedFiles(fileOrSubdirectory, prefix, fileNamePrefixSeparator) ?? new List<string>();
				foreach (var subFile in subFiles)
				{
					if (subFile != null)
					{
						remoteFilePaths.Add(subFile);
					}
				}
			}

			return remoteFilePaths;
		}

		/// <summary>
		/// Download counterpart of GetPrefixedFiles. The file is saved under its title with the
		/// prefix and separator removed.
		/// </summary>
		private IEnumerable<SourceObjectFileClassExt> DownloadPrefixedFiles(string remotePath, string prefix, string fileNamePrefixSeparator, string downloadLocation)
		{
			if (Connection == null)
			{
				throw new ImportException("Unable to get files. Connection to file system not set.");
			}
			if (string.IsNullOrWhiteSpace(prefix))
			{
				throw new ImportException("Import prefix not set.");
			}
			downloadLocation = downloadLocation ?? ".";

			Log.Debug("Downloading files from {RemotePath} with prefix {ImportPrefix} and separator {ImportFileNamePrefixSeparator} to {DownloadLocation}.", remotePath, prefix, fileNamePrefixSeparator, downloadLocation);
			if (Connection.DirectoryExists(remotePath))
			{
				return DownloadPrefixedFilesFromDirectory(remotePath, prefix, fileNamePrefixSeparator, downloadLocation);
			}

			if (TryGetTitle(remotePath, prefix, fileNamePrefixSeparator, out var title))
			{
				return DownloadFileAsSourceObjectFile(remotePath, downloadLocation, title);
			}

			return Enumerable.Empty<SourceObjectFileClassExt>();
		}

		/// <summary>
		/// Accepts a file only when its name without extension starts with the prefix plus the
		/// separator and something non-blank remains after them. For example, prefix INV01 and
		/// separator _ turn INV01_scan.pdf into the title scan, while INV01_.pdf and INV02_scan.pdf
		/// are rejected. A null separator makes the prefix alone the required start.
		/// </summary>
		private bool TryGetTitle(string remotePath, string prefix, string fileNamePrefixSeparator, out string title)
		{
			title = null;

			if (Connection == null || !Connection.FileExists(remotePath))
			{
				return false;
			}

			title = Connection.GetFileNameWithoutExtension(remotePath);
			if (string.IsNullOrWhiteSpace(title))
			{
				return false;
			}

			if (!title.StartsWith(prefix + fileNamePrefixSeparator))
			{
				Log.Trace("Title {ImportTitle} does not start with {ImportPrefixAndSeparator}", title, prefix + fileNamePrefixSeparator);
				return false;
			}

			title = title.Substring((prefix + fileNamePrefixSeparator).Length);
			if (string.IsNullOrWhiteSpace(title))
			{
				Log.Trace("Title is empty after removal of import prefix and separator.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Encryption is applied to files found directly in this folder as they come back, as
		/// subfolder files are encrypted at their own level; the
		/// encrypted list is cleared per subfolder and only serves as a buffer.
		/// </summary>
		private IEnumerable<SourceObjectFileClassExt> DownloadPrefixedFilesFromDirectory(string remotePath, string prefix, string fileNamePrefixSeparator, string downloadLocation)
		{
			var result = new List<SourceObjectFileClassExt>();
			var encryptedResult = new List<SourceObjectFileClassExt>();
			var filesAndSubdirectories = Connection?.GetDirectoryFilesAndSubdirectories(remotePath) ?? new List<string>();
			foreach (var fileOrSubdirectory in filesAndSubdirectories)
			{
				// Each entry gets its own local folder before the recursive call, and a file
				// entry's download is written there.
				var subDownloadLocation = Path.Combine(downloadLocation, Connection?.GetDirectoryName(fileOrSubdirectory) ?? string.Empty);
				Directory.CreateDirectory(subDownloadLocation);

				var subFiles = DownloadPrefixedFiles(fileOrSubdirectory, prefix, fileNamePrefixSeparator, subDownloadLocation) 
					?? new List<SourceObjectFileClassExt>();
				// Subdirectory results are taken as they are, since their files were encrypted one
				// level down.
				if (Connection.DirectoryExists(fileOrSubdirectory))
				{
					result.AddRange(subFiles.Where(file => file != null));
				}
				else
				{
					AddFiles(result, encryptedResult, subFiles);
				}
			}

			return result;
		}

		/// <summary>
		/// With encryption configured, each non-null file is encrypted in place by the encryptor
		/// for its extension and then appended. The encrypted list is emptied first, so files from
		/// earlier entries are not appended twice. Without encryption the non-null files are
		/// appended unchanged.
		/// </summary>
		private void AddFiles(List<SourceObjectFileClassExt> result, List<SourceObjectFileClassExt> encrypted, IEnumerable<SourceObjectFileClassExt> files)
		{
			if (Settings.FileEncryption != null)
			{
				encrypted.Clear();
				foreach (var file in files)
				{
					if (file != null)
					{
						var encryptor = FileEncryptorFactory.GetEncryptor(file.Extension);
						encryptor?.EncryptFile(file.SourceFilePath, Settings.FileEncryption);
						encrypted.Add(file);
					}
				}
				result.AddRange(encrypted.Where(file => file != null));
			}
			else
			{
				result.AddRange(files.Where(file => file != null));
			}
		}

		/// <summary>
		/// Reads the whole remote file into memory and writes it into the download folder as the
		/// title plus extension, made a valid file name. An existing local file with that name is
		/// overwritten. A blank path or location, an unusable name or a null read returns nothing
		/// instead of throwing.
		/// </summary>
		private IEnumerable<SourceObjectFileClassExt> DownloadFileAsSourceObjectFile(string remotePath, string downloadLocation, string title)
		{
			if (string.IsNullOrWhiteSpace(remotePath))
			{
				return Enumerable.Empty<SourceObjectFileClassExt>();
			}

			if (string.IsNullOrWhiteSpace(downloadLocation))
			{
				Log.Warn("Cannot download file from remote path {RemotePath}. Download location not set.", remotePath);
				return Enumerable.Empty<SourceObjectFileClassExt>();
			}

			// The extension is kept without its leading dot, since the dot is added back in the
			// file name below.
			string extension = Connection?.GetExtension(remotePath)?.TrimStart('.');
			
			var filename = $"{title}.{extension}".ToValidFileName();
			if (string.IsNullOrWhiteSpace(filename))
			{
				Log.Trace("Filename is empty after conversion to valid filename.");
				return Enumerable.Empty<SourceObjectFileClassExt>();
			}

			var remoteFile = Connection?.ReadAllBytes(remotePath);
			if (remoteFile == null)
			{
				Log.Warn("Cannot download file from remote path {RemotePath}. File is empty.", remotePath);
				return Enumerable.Empty<SourceObjectFileClassExt>();
			}
			// Size is logged in whole kilobytes by integer division, so 1500 bytes show as 1.
			Log.Debug("Downloaded file {Filename} from remote path {RemotePath}. Size {FileSizeKb} kb.", filename, remotePath, remoteFile.Length / 1024);

			var downloadedFilePath = System.IO.Path.Combine(downloadLocation, filename);
			Log.Debug("Saving file {Filename} from remote path {RemotePath} to {DownloadLocation}.", filename, remotePath, downloadLocation);
			System.IO.File.WriteAllBytes(downloadedFilePath, remoteFile);
			Log.Debug("Saved file {Filename} from remote path {RemotePath} to {DownloadLocation}.", filename, remotePath, downloadLocation);

			// Title is the stripped title rather than the remote name, and CreateOrUpdateObject
			// uses it as the object title for a single-file document.
			return new[] { new SourceObjectFileClassExt
			{
				Title = title,
				Extension = extension,
				SourceFilePath = downloadedFilePath,
				RemoteFilePath = remotePath,
			}};
		}
	}
}
