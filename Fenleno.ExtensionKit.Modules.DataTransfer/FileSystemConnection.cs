/*
 * Forwards file, directory and path requests to three pluggable operation objects, using the
 * matching object for each call. Every member first checks whether its object is present, and what
 * happens when it is missing depends on the kind of call. File and path existence checks, name
 * lookups and path combining throw DataTransferException. Writes and deletes return without doing
 * anything, reads return null, DirectoryExists returns false and listings return an empty array.
 * SaveFile uses two of the objects in turn: it builds the target path with the path object first
 * and only then writes with the file object.
 */
using System.Linq;
using Fenleno.ExtensionKit.Common.FileTransfer;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer
{
    public partial class FileSystemConnection
    {
        /// <summary>
        /// Each of these three fields may be null, and every member tests the one it needs before
        /// calling through it.
        /// </summary>
        private readonly IFileOperations _fileOperations;
        private readonly IDirectoryOperations _directoryOperations;
        private readonly IPathOperations _pathOperations;

        public readonly string Host;

        public bool FileExists(string path)
        {
            switch (_fileOperations)
            {
                case null:
                    // A missing file object throws here rather than answering false, so an
                    // unconfigured connection is not reported as an absent file; DirectoryExists
                    // behaves differently.
                    throw new DataTransferException("Could not get file from path.");
                default:
                    return _fileOperations.Exists(path);
            }
        }
        /// <summary>
        /// With no file object this returns without writing or raising an error, so the caller gets
        /// no sign that the contents were not stored; the string overload below behaves the same
        /// way.
        /// </summary>
        public void CreateFile(string path, byte[] contents, bool overwrite = true)
        {
            switch (_fileOperations)
            {
                case null:
                    return;
                default:
                    _fileOperations.Create(path, contents, overwrite);
                    break;
            }
        }
        public void CreateFile(string path, string contents, bool overwrite = true)
        {
            switch (_fileOperations)
            {
                case null:
                    return;
                default:
                    _fileOperations.Create(path, contents, overwrite);
                    break;
            }
        }
        public void DeleteFile(string path)
        {
            switch (_fileOperations)
            {
                case null:
                    return;
                default:
                    _fileOperations.Delete(path);
                    break;
            }
        }
        public byte[] ReadAllBytes(string path)
        {
            switch (_fileOperations)
            {
                case null:
                    // Null here means no file object is set; callers must check for it before
                    // using the array.
                    return null;
                default:
                    return _fileOperations.ReadBytes(path);
            }
        }
        public string ReadAllText(string path)
        {
            switch (_fileOperations)
            {
                case null:
                    return null;
                default:
                    return _fileOperations.ReadText(path);
            }
        }
        public string GetFileName(string path)
        {
            // The null-conditional call sends a missing file object and a null result from
            // GetFileName to the same case below, so both throw the same exception.
            var name = _fileOperations?.GetFileName(path);

            switch (name)
            {
                case null:
                    throw new DataTransferException("Could not get file name.");
                default:
                    return name;
            }
        }
        public void SaveFile(string folder, string fileName, byte[] contents, bool overwrite)
        {
            // The path is combined first: a missing path object, a null result or a blank result
            // such as "  " all throw before any write is tried.
            var path = _pathOperations?.Combine(folder, fileName);

            switch (path)
            {
                case null:
                case var _ when string.IsNullOrWhiteSpace(path):
                    throw new DataTransferException("Could not get file path for save.");
                default:
                    switch (_fileOperations)
                    {
                        // Unlike a bad path, a missing file object ends the call quietly, so a
                        // valid folder and name can still produce no file.
                        case null:
                            return;
                        default:
                            _fileOperations.Create(path, contents, overwrite);
                            break;
                    }
                    break;
            }
        }
        public bool DirectoryExists(string path)
        {
            switch (_directoryOperations)
            {
                case null:
                    // Returns false instead of throwing, unlike FileExists and Exists, so a
                    // missing directory object looks the same as a directory that is not there.
                    return false;
                default:
                    return _directoryOperations.Exists(path);
            }
        }
        public void DeleteDirectory(string path)
        {
            switch (_directoryOperations)
            {
                case null:
                    return;
                default:
                    _directoryOperations.Delete(path);
                    break;
            }
        }
        public string GetDirectoryName(string path)
        {
            var name = _directoryOperations?.GetName(path);

            switch (name)
            {
                case null:
                    throw new DataTransferException("Could not get directory name.");
                default:
                    return name;
            }
        }
        public void CreateDirectory(string path)
        {
            switch (_directoryOperations)
            {
                case null:
                    return;
                default:
                    _directoryOperations.Create(path);
                    break;
            }
        }
        public System.Collections.Generic.IEnumerable<string> GetDirectoryFiles(string path)
        {
            // A missing directory object and a null listing both become an empty array, so callers
            // can enumerate the result without a null check; for example, with no directory
            // object, GetDirectoryFiles("x") yields zero items.
            System.Collections.Generic.IEnumerable<string> files = _directoryOperations?.GetFiles(path);

            switch (files)
            {
                case null:
                    files = new string[0];
                    break;
            }

            return files;
        }
        public System.Collections.Generic.IEnumerable<string> GetDirectoryFiles(string path, string searchPattern)
        {
            // searchPattern is forwarded unchanged, so its syntax is whatever GetFiles accepts.
            System.Collections.Generic.IEnumerable<string> files = _directoryOperations?.GetFiles(path, searchPattern);

            switch (files)
            {
                case null:
                    files = new string[0];
                    break;
            }

            return files;
        }
        public System.Collections.Generic.IEnumerable<string> GetDirectories(string path)
        {
            System.Collections.Generic.IEnumerable<string> directories = _directoryOperations?.GetSubdirectories(path);

            switch (directories)
            {
                case null:
                    directories = new string[0];
                    break;
            }

            return directories;
        }
        public System.Collections.Generic.IEnumerable<string> GetDirectories(string path, string searchPattern)
        {
            System.Collections.Generic.IEnumerable<string> directories = _directoryOperations?.GetSubdirectories(path, searchPattern);

            switch (directories)
            {
                case null:
                    directories = new string[0];
                    break;
            }

            return directories;
        }
        public System.Collections.Generic.IEnumerable<string> GetDirectoryFilesAndSubdirectories(string path)
        {
            // Files and subdirectories come back in one sequence from a single call, with the same
            // empty-array fallback as the other listings.
            System.Collections.Generic.IEnumerable<string> files = _directoryOperations?.GetFilesAndSubdirectories(path);

            switch (files)
            {
                case null:
                    files = new string[0];
                    break;
            }

            return files;
        }
        public bool Exists(string path)
        {
            switch (_pathOperations)
            {
                case null:
                    // Like FileExists, this throws when the path object is missing rather than
                    // answering false.
                    throw new DataTransferException("Could not check path.");
                default:
                    return _pathOperations.Exists(path);
            }
        }
        /// <summary>
        /// recursive defaults to false and is forwarded as given; with no path object nothing is
        /// deleted and no error is raised.
        /// </summary>
        public void Delete(string path, bool recursive = false)
        {
            switch (_pathOperations)
            {
                case null:
                    return;
                default:
                    _pathOperations.Delete(path, recursive);
                    break;
            }
        }
        public string GetFullPath(string path)
        {
            // Throws only when the path object is missing or returns null; any non-null string,
            // including an empty one, is passed back as is.
            var fullPath = _pathOperations?.GetFullPath(path);

            switch (fullPath)
            {
                case null:
                    throw new DataTransferException("Could not get path.");
                default:
                    return fullPath;
            }
        }
        public string GetFileNameWithoutExtension(string path)
        {
            var fileName = _pathOperations?.GetFileNameWithoutExtension(path);

            switch (fileName)
            {
                case null:
                    throw new DataTransferException("Could not get file name without extension.");
                default:
                    return fileName;
            }
        }
        public string GetExtension(string path)
        {
            // Only null throws; an empty extension string, if the path object returns one for a
            // name without an extension, is returned unchanged.
            var extension = _pathOperations?.GetExtension(path);

            switch (extension)
            {
                case null:
                    throw new DataTransferException("Could not get extension from path.");
                default:
                    return extension;
            }
        }
        public string CombinePaths(params string[] paths)
        {
            // Null or zero-length input returns null before the path object is consulted. So
            // CombinePaths() gives null even when no path object is set, while CombinePaths("a")
            // with no path object throws.
            switch (paths)
            {
                case null:
                case var _ when !paths.Any():
                    return null;
            }

            // The whole array goes to Combine in a single call, for example ("a", "b", "c"),
            // rather than being joined two parts at a time here.
            var path = _pathOperations?.Combine(paths);

            switch (path)
            {
                case null:
                    throw new DataTransferException("Could not combine paths.");
                default:
                    return path;
            }
        }
    }
}
