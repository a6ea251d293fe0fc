/*
 * Directory-level operations on the local file system, run inside an Impersonator scope built from
 * the shared LocalFileSystemConnection's domain, username and password. Every public method
 * follows the same pattern: open the scope, make the System.IO call, log the outcome through
 * Serilog, and on any failure rethrow a plain Exception that names the path and carries the
 * original as its inner exception. The delete and listing methods first call Exists, which opens
 * its own Impersonator scope nested inside the caller's. A missing directory gives a null result
 * from the listings and a silent no-op from Delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Serilog;
using Fenleno.ExtensionKit.Common.Disk;
using Fenleno.ExtensionKit.Common.FileTransfer;

namespace Fenleno.ExtensionKit.Common.LocalFileTransfer
{
    public class DirectoryOperations : IDirectoryOperations
    {
        /// <summary>
        /// Source of the credentials. It is set once in the constructor and read each time an
        /// Impersonator scope is opened.
        /// </summary>
        private readonly LocalFileSystemConnection _connection;

        public DirectoryOperations(LocalFileSystemConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Directory.Exists reports false rather than throwing for invalid or inaccessible paths,
        /// so the catch here mostly covers failures raised while creating the Impersonator.
        /// </summary>
        public bool Exists(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    if (Directory.Exists(path))
                    {
                        Log.Verbose("Directory {DirectoryPath} exists.", path);
                        return true;
                    }

                    Log.Verbose("Directory {DirectoryPath} does not exist.", path);
                    return false;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error checking if directory " + path + " exists.", e);
            }
        }

        public void Delete(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    // A missing directory returns without error or log entry, so deleting twice
                    // does no harm.
                    if (!Exists(path))
                    {
                        return;
                    }

                    // This is a non-recursive delete. A directory that still holds files or
                    // subdirectories makes Directory.Delete throw an IOException, which the catch
                    // below rewraps.
                    Directory.Delete(path);

                    Log.Information("Deleted directory {DirectoryPath}.", path);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error deleting directory " + path + ".", e);
            }
        }

        public void Create(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    // An existing directory is left as it is and nothing is logged.
                    if (Directory.Exists(path))
                    {
                        return;
                    }

                    // CreateDirectory also creates any missing parents. For C:\a\b\c with only
                    // C:\a present, both b and c are created.
                    Directory.CreateDirectory(path);

                    Log.Information("Created directory {DirectoryPath}.", path);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error creating directory " + path + ".", e);
            }
        }

        public IEnumerable<string> GetFiles(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    // Null, not an empty sequence, signals a missing directory. An existing but
                    // empty directory yields an empty array instead.
                    if (!Exists(path))
                    {
                        return null;
                    }

                    // Only the top level is listed. Each entry is path joined with a file name, so
                    // entries are relative when path is relative.
                    var filePaths = Directory.GetFiles(path);

                    Log.Information("Found {FilesCnt} files in directory {DirectoryPath}.", filePaths.Length, path);

                    return filePaths;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error getting files from directory " + path + ".", e);
            }
        }

        public IEnumerable<string> GetFiles(string path, string searchPattern)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    if (!Exists(path))
                    {
                        return null;
                    }

                    // searchPattern uses the Directory.GetFiles wildcards, where * matches any run
                    // of characters and ? matches one character; for example "*.csv".
                    var filePaths = Directory.GetFiles(path, searchPattern);

                    Log.Information(
                        "Found {FilesCnt} files matching pattern {FilesSearchPattern} in directory {DirectoryPath}.",
                        filePaths.Length, searchPattern, path);

                    return filePaths;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error getting files matching pattern " + searchPattern + " from directory " +
                                    path + ".", e);
            }
        }

        public IEnumerable<string> GetSubdirectories(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    if (!Exists(path))
                    {
                        return null;
                    }

                    // Only immediate subdirectories are returned; nested levels are not searched.
                    var directoryPaths = Directory.GetDirectories(path);

                    Log.Information("Found {SubdirectoriesCnt} subdirectories in directory {DirectoryPath}.",
                        directoryPaths.Length,
                        path);

                    return directoryPaths;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error getting subdirectories from directory " + path + ".", e);
            }
        }

        public IEnumerable<string> GetSubdirectories(string path, string searchPattern)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    if (!Exists(path))
                    {
                        return null;
                    }

                    var directoryPaths = Directory.GetDirectories(path, searchPattern);

                    Log.Information(
                        "Found {SubdirectoriesCnt} files matching pattern {SubdirectoriesSearchPattern} in directory {DirectoryPath}.",
                        directoryPaths.Length, searchPattern, path);

                    return directoryPaths;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error getting subdirectories matching pattern " + searchPattern +
                                    " from directory " + path + ".", e);
            }
        }

        public IEnumerable<string> GetFilesAndSubdirectories(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    if (!Exists(path))
                    {
                        return null;
                    }

                    // Files are added before directories, so every file entry comes first in the
                    // list, followed by every subdirectory entry.
                    var subitems = new List<string>();
                    subitems.AddRange(Directory.GetFiles(path));
                    subitems.AddRange(Directory.GetDirectories(path));

                    Log.Information("Found {SubitemsCnt} files and subdirectories in directory {DirectoryPath}.",
                        subitems.Count, path);

                    return subitems;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error getting files and subdirectories from directory " + path + ".", e);
            }
        }

        public string GetName(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    // This is pure string work that takes the text after the last / or \. For
                    // C:\data\in, LastIndexOfAny gives 7 and the result is "in". With no separator
                    // it gives -1, so the whole string comes back. A trailing separator yields an
                    // empty string.
                    return path.Substring(path.LastIndexOfAny(new[] {'/', '\\'}) + 1);
                }
            }
            catch (Exception e)
            {
                // A null path raises a NullReferenceException inside the try, and it is rethrown
                // here wrapped.
                throw new Exception("Error getting name of directory " + path + ".", e);
            }
        }
    }
}
