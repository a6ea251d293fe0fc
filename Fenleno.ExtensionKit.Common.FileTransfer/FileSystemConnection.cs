using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Fenleno.ExtensionKit.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.FileTransfer.Config;
using Fenleno.ExtensionKit.Common.FileTransfer.Settings;
using Fenleno.ExtensionKit.Common.FileTransferBase;
using Fenleno.ExtensionKit.Common.NetworkFileTransfer;
using Fenleno.ExtensionKit.Common.Sftp;

namespace Fenleno.ExtensionKit.Common.FileTransfer
{
    /// <summary>
    /// Established file operations for file system connection.
    /// </summary>
    public class FileSystemConnection : IDisposable
    {
        /// <summary>
        /// Shared by every instance; only used to record failures while disposing connections.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set only by SetSftpConnection; while null, the null-propagating wrappers below do
        /// nothing or return null or empty, and only the guarded members throw.
        /// </summary>
        private IFileOperations? _fileOperations;
        private IDirectoryOperations? _directoryOperations;
        private IPathOperations? _pathOperations;
        /// <summary>
        /// Owned by this instance and disposed in Dispose; the operation objects below share this
        /// one connection.
        /// </summary>
        private SftpConnection? _sftpConnection;
        /// <summary>
        /// Never assigned in this class, so Dispose finds it null and the null-conditional call
        /// skips it.
        /// </summary>
        private FileShareConnection? _fileShareConnection;
        /// <summary>
        /// Makes a second Dispose call a no-op.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Host connected to.
        /// </summary>
        public string? Host { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemConnection"/> class.
        /// </summary>
        /// <param name="settings">Settings.</param>
        public FileSystemConnection(SftpServerSettings settings)
        {
            // Throws FileTransferException when settings is null, so a constructed instance always
            // has its operations set.
            SetSftpConnection(settings);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemConnection"/> class.
        /// </summary>
        /// <param name="path">Path to operate on.</param>
        /// <param name="settings">Settings.</param>
        public FileSystemConnection(string path, FileTransportSettingsBase settings)
        {
            // Checked first because TransportType is read from settings right after.
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // Sftp is the only transport type; any other value falls through to the exception
            // below.
            if (settings.TransportType == Enums.TransportType.Sftp)
            {
                SetSftpConnection(settings.SftpServerSettings);
                // Skips the exception that is thrown for every non-SFTP transport type.
                return;
            }

            throw new FileTransferException("Invalid transport type");
        }

        /// <summary>
        /// Initializes the SFTP connection and the directory, file and path operations; sets the connection host.
        /// </summary>
        /// <exception cref="FileTransferException">Thrown when the SFTP settings are not configured.</exception>
        private void SetSftpConnection(SftpServerSettings? s)
        {
            // A transfer configured for SFTP can still carry no server settings; failing here
            // keeps the operation fields from staying null.
            if (s == null)
            {
                throw new FileTransferException("Sftp connection not configured.");
            }

            // Port defaults to 22 in SftpServerSettings when not configured.
            _sftpConnection = new SftpConnection(
                s.Host,
                s.Port,
                s.Username,
                s.Password);

            // Host comes from the client's connection info and is null if that info is null, so it
            // can differ from the configured host string.
            Host = _sftpConnection.GetClient().ConnectionInfo?.Host;

            // All three operation objects share one connection; disposing it leaves them unusable.
            _directoryOperations = new Sftp.DirectoryOperations(_sftpConnection);
            _fileOperations = new Sftp.FileOperations(_sftpConnection);
            _pathOperations = new Sftp.PathOperations(_sftpConnection);
        }

        /// <summary>
        /// Checks if a file exists at the specified path.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns>true if the file exists; otherwise, false.</returns>
        /// <exception cref="FileTransferException">Thrown when file operations are not initialized.</exception>
        public bool FileExists(string path) =>
            (_fileOperations ??
             throw new FileTransferException("Could not get file from path."))
            .Exists(path);

        /// <summary>
        /// Creates multiple files from a dictionary of paths and contents.
        /// </summary>
        /// <param name="files">Dictionary mapping file paths to file contents.</param>
        /// <param name="duplicateBehavior">Behavior when duplicates are detected.</param>
        /// <exception cref="FileTransferException">Thrown when directory does not exist for any file.</exception>
        public void CreateFiles(Dictionary<string, byte[]> files, DuplicateBehavior duplicateBehavior = DuplicateBehavior.Skip) =>
            _fileOperations?.CreateMany(files, duplicateBehavior);

        /// <summary>
        /// Creates a file at the specified path with the given contents (byte array).
        /// </summary>
        /// <param name="path">The path where the file should be created.</param>
        /// <param name="contents">The file contents as bytes.</param>
        /// <param name="duplicateBehavior">Behavior when duplicates are detected.</param>
        /// <exception cref="FileTransferException">Thrown when directory does not exist or file creation fails.</exception>
        public void CreateFile(string path, byte[] contents, DuplicateBehavior duplicateBehavior = DuplicateBehavior.Skip) =>
            _fileOperations?.Create(path, contents, duplicateBehavior);

        /// <summary>
        /// Creates a file at the specified path with the given contents (string).
        /// </summary>
        /// <param name="path">The path where the file should be created.</param>
        /// <param name="contents">The file contents as a string.</param>
        /// <param name="duplicateBehavior">Behavior when duplicates are detected.</param>
        /// <exception cref="FileTransferException">Thrown when directory does not exist or file creation fails.</exception>
        public void CreateFile(string path, string contents, DuplicateBehavior duplicateBehavior = DuplicateBehavior.Skip) =>
            _fileOperations?.Create(path, contents, duplicateBehavior);

        /// <summary>
        /// Deletes a file at the specified path.
        /// </summary>
        /// <param name="path">The path of the file to delete.</param>
        public void DeleteFile(string path) =>
            _fileOperations?.Delete(path);

        /// <summary>
        /// Reads all bytes from a file at the specified path.
        /// </summary>
        /// <param name="path">The path of the file to read.</param>
        /// <returns>The file contents as a byte array.</returns>
        public byte[]? ReadAllBytes(string path) =>
            _fileOperations?.ReadBytes(path);

        /// <summary>
        /// Reads all text from a file at the specified path.
        /// </summary>
        /// <param name="path">The path of the file to read.</param>
        /// <returns>The file contents as a string.</returns>
        public string? ReadAllText(string path) =>
            _fileOperations?.ReadText(path);

        /// <summary>
        /// Gets the file name from the specified path (including directory on Sftp).
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>The file name.</returns>
        /// <exception cref="FileTransferException">Thrown when file operations are not initialized.</exception>
        public string GetFileName(string path) =>
            _fileOperations?.GetFileName(path)
            ?? throw new FileTransferException("Could not get file name.");

        /// <summary>
        /// Saves a file to the specified folder with the given filename.
        /// </summary>
        /// <param name="folder">The destination folder.</param>
        /// <param name="fileName">The filename to save as.</param>
        /// <param name="contents">The file contents as bytes.</param>
        /// <param name="duplicateBehavior">Behavior when duplicates are detected.</param>
        /// <exception cref="FileTransferException">Thrown when directory does not exist or file creation fails.</exception>
        public void SaveFile(string folder, string? fileName, byte[] contents, DuplicateBehavior duplicateBehavior)
        {
            // With path operations unset, path stays null and the check below throws instead of
            // writing nowhere.
            var path =
                _pathOperations?.Combine(folder, fileName);

            // Also rejects a combine result that is empty or whitespace, for example when both
            // folder and fileName are blank.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new FileTransferException("Could not get file path for save.");
            }

            // path is known to be non-blank here; duplicate handling is left to the file
            // operations.
            _fileOperations?.Create(path, contents, duplicateBehavior);
        }

        /// <summary>
        /// Checks if a directory exists at the specified path.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns>true if the directory exists; otherwise, false.</returns>
        public bool DirectoryExists(string path) =>
            _directoryOperations?.Exists(path) ?? false;

        /// <summary>
        /// Deletes a directory at the specified path (must be empty).
        /// </summary>
        /// <param name="path">The path of the directory to delete.</param>
        /// <exception cref="FileTransferException">Thrown when directory is not empty.</exception>
        public void DeleteDirectory(string path) =>
            _directoryOperations?.Delete(path);

        /// <summary>
        /// Gets the directory name from the specified path (including parent directory on Sftp).
        /// </summary>
        /// <param name="path">The path to the directory.</param>
        /// <returns>The directory name.</returns>
        /// <exception cref="FileTransferException">Thrown when directory operations are not initialized or directory does not exist.</exception>
        public string GetDirectoryName(string path) =>
            _directoryOperations?.GetName(path)
            ?? throw new FileTransferException("Could not get directory name.");

        /// <summary>
        /// Creates a directory at the specified path.
        /// </summary>
        /// <param name="path">The path where the directory should be created.</param>
        /// <exception cref="FileTransferException">Thrown when directory creation fails.</exception>
        public void CreateDirectory(string path) =>
            _directoryOperations?.Create(path);

        /// <summary>
        /// Gets all file paths in a directory (non-recursive).
        /// </summary>
        /// <param name="path">The path to the directory.</param>
        /// <returns>An enumerable of file paths.</returns>
        public IEnumerable<string> GetDirectoryFiles(string path) =>
            _directoryOperations?.GetFiles(path) ?? [];

        /// <summary>
        /// Gets all file paths in a directory matching the specified search pattern (non-recursive).
        /// </summary>
        /// <param name="path">The path to the directory.</param>
        /// <param name="searchPattern">Search pattern (e.g. "*.txt") to match file names against.</param>
        /// <returns>An enumerable of file paths.</returns>
        public IEnumerable<string> GetDirectoryFiles(string path, string searchPattern) =>
            _directoryOperations?.GetFiles(path, searchPattern) ?? [];

        /// <summary>
        /// Gets all subdirectory paths in a directory (non-recursive).
        /// </summary>
        /// <param name="path">The path to the directory.</param>
        /// <returns>An enumerable of subdirectory paths.</returns>
        public IEnumerable<string> GetDirectories(string path) =>
            _directoryOperations?.GetSubdirectories(path) ?? [];

        /// <summary>
        /// Gets all subdirectory paths in a directory matching the specified search pattern (non-recursive).
        /// </summary>
        /// <param name="path">The path to the directory.</param>
        /// <param name="searchPattern">Search pattern (e.g. "Directory") to match directory names against.</param>
        /// <returns>An enumerable of subdirectory paths.</returns>
        public IEnumerable<string> GetDirectories(string path, string searchPattern) =>
            _directoryOperations?.GetSubdirectories(path, searchPattern) ?? [];

        /// <summary>
        /// Gets all file and subdirectory paths in a directory.
        /// </summary>
        /// <param name="path">The path to the directory.</param>
        /// <returns>An enumerable of file and directory paths.</returns>
        public IEnumerable<string> GetDirectoryFilesAndSubdirectories(string path) =>
            _directoryOperations?.GetFilesAndSubdirectories(path) ?? [];

        /// <summary>
        /// Checks if a file or directory exists at the specified path.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns>true if the file or directory exists; otherwise, false.</returns>
        /// <exception cref="FileTransferException">Thrown when path operations are not initialized.</exception>
        public bool Exists(string path) =>
            (_pathOperations ??
             throw new FileTransferException("Could not check path."))
            .Exists(path);

        /// <summary>
        /// Deletes a file or directory at the specified path.
        /// </summary>
        /// <param name="path">The path to delete.</param>
        /// <param name="recursive"> Optional parameter for delete operation, delete subdirectories.</param>
        public void Delete(string path, bool recursive = false) =>
            _pathOperations?.Delete(path, recursive);

        /// <summary>
        /// Gets the full path for the specified path (combines relative path with base directory).
        /// </summary>
        /// <param name="path">The path to convert to full path.</param>
        /// <returns>The full absolute path.</returns>
        /// <exception cref="FileTransferException">Thrown when path operations are not initialized.</exception>
        public string? GetFullPath(string path) =>
            _pathOperations?.GetFullPath(path)
            ?? throw new FileTransferException("Could not get path.");

        /// <summary>
        /// Gets the filename without extension from the specified path.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>The filename without extension.</returns>
        /// <exception cref="FileTransferException">Thrown when path operations are not initialized.</exception>
        public string GetFileNameWithoutExtension(string path) =>
            _pathOperations?.GetFileNameWithoutExtension(path)
            ?? throw new FileTransferException("Could not get file name without extension.");

        /// <summary>
        /// Gets the file extension from the specified path.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>The file extension.</returns>
        /// <exception cref="FileTransferException">Thrown when path operations are not initialized.</exception>
        public string GetExtension(string path) =>
            _pathOperations?.GetExtension(path)
            ?? throw new FileTransferException("Could not get extension from path.");

        /// <summary>
        /// Combines path segments into a single path.
        /// </summary>
        /// <param name="paths">Path segments to combine.</param>
        /// <returns>Combined path.</returns>
        /// <exception cref="FileTransferException">Thrown when path operations are not initialized.</exception>
        public string? CombinePaths(params string[] paths) =>
            paths is { Length: > 0 }
                ? _pathOperations?.Combine(paths) ??
                  throw new FileTransferException("Could not combine paths.")
                : null;


        /// <summary>
        /// Disposes resources used by the file system connection.
        /// </summary>
        public void Dispose()
        {
            // Runs the managed cleanup; finalization is suppressed because nothing is left for a
            // finalizer to release.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes connections.
        /// </summary>
        /// <param name="disposing">True if disposing managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Keeps repeated Dispose calls from disposing the connections twice.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Exceptions during cleanup are logged and swallowed so that Dispose never throws
                // to callers.
                try
                {
                    // If this call throws, the file share connection below is not disposed,
                    // because both share one try block.
                    _sftpConnection?.Dispose();
                    _fileShareConnection?.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, "Exception while disposing FileSystemConnection operations.");
                }
            }

            // Set even when disposal failed, so a failed cleanup is not retried.
            _disposed = true;
        }
    }
}
