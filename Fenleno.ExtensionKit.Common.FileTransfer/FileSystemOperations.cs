/*
 * Declares the file, directory and path operations that one transport provides.
 * FileSystemConnection holds one of each, and for SFTP all three share one connection.
 * FileOperationsDuplicateBehavior builds its Skip, Overwrite and CreateNew handling from Exists
 * and Create.
 */
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.FileTransfer
{
    /// <summary>
    /// File operations of one transport (network share, SFTP, ...).
    /// </summary>
    public interface IFileOperations
    {
        /// <summary>
        /// FileOperationsDuplicateBehavior calls this once for each "name-N.ext" candidate until
        /// one is free, so N probes are made when N-1 suffixed copies exist.
        /// </summary>
        bool Exists(string path);
        void Delete(string path);
        void Create(string path, bool overwrite = true);
        /// <summary>
        /// The DuplicateBehavior extensions pass overwrite false only for Skip.
        /// </summary>
        void Create(string path, byte[] contents, bool overwrite = true);
        void Create(string path, string contents, bool overwrite = true);
        string ReadText(string path);
        byte[] ReadBytes(string path);
        string GetFileName(string path);
    }

    /// <summary>
    /// Directory operations of one transport.
    /// </summary>
    public interface IDirectoryOperations
    {
        bool Exists(string path);
        void Delete(string path);
        void Create(string path);
        IEnumerable<string> GetFiles(string path);
        IEnumerable<string> GetFiles(string path, string searchPattern);
        string GetName(string path);
        IEnumerable<string> GetSubdirectories(string path);
        IEnumerable<string> GetSubdirectories(string path, string searchPattern);
        IEnumerable<string> GetFilesAndSubdirectories(string path);
    }

    /// <summary>
    /// Path operations of one transport.
    /// </summary>
    public interface IPathOperations
    {
        bool Exists(string path);
        void Delete(string path, bool recursive = false);
        string GetFullPath(string path);
        string GetExtension(string path);
        string GetFileNameWithoutExtension(string path);
        /// <summary>
        /// FileSystemConnection.SaveFile throws if this returns null or blank.
        /// </summary>
        string Combine(params string[] paths);
    }
}
