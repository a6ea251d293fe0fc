/*
 * Performs directory checks, creation, deletion and listing on a network file share, and splits a
 * directory name off a path. Every public method wraps its work in a NetworkShareAccesser session
 * built from the stored FileShareConnection. Each call therefore connects to the server named in
 * that connection's Path and disconnects when its using block ends. Delete and the listing methods
 * call Exists inside their own session, which opens and closes a second, nested session to the
 * same server. Any failure, including a failed share connection, is rethrown as a plain Exception
 * naming the path, with the original as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using Fenleno.ExtensionKit.Common.FileTransfer;

namespace Fenleno.ExtensionKit.Common.NetworkFileTransfer
{
    /// <summary>
    /// Class for performing operations with directories on the file system.
    /// </summary>
    public class DirectoryOperations : IDirectoryOperations
    {
        //------------------------------------------------------------------------------

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connection">Network file system connection.</param>
        public DirectoryOperations(FileShareConnection connection)
        {
            // The connection is kept without a null check. If it is null, the first operation
            // fails with a NullReferenceException when reading its Path, and the method wraps that
            // like any other error.
            _connection = connection;
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Check if a directory exists.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <returns>Flag whether the directory exists.</returns>
        public bool Exists(string path)
        {
            try
            {
                // The session targets the server part of _connection.Path, not of the path
                // argument. A Path of \\srv\data\in connects to \\srv, and a Path not starting
                // with two slashes connects to \\localhost. Disposal at the end of the using block
                // cancels that connection.
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    // Directory.Exists returns false rather than throwing for a missing,
                    // malformed, null or inaccessible path. The catch below is therefore mainly
                    // reached when opening the share session fails.
                    if (Directory.Exists(path))
                    {
                        _logger.Trace("Directory {DirectoryPath} exists.", path);
                        return true;
                    }
                    else
                    {
                        _logger.Trace("Directory {DirectoryPath} does not exist.", path);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error checking if directory {path} exists.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Delete a directory.
        /// </summary>
        /// <param name="path">Directory path.</param>
        public void Delete(string path)
        {
            try
            {
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    // Exists opens its own session and wraps its own errors, so a failure there
                    // reaches the caller wrapped twice. A missing directory is not an error: the
                    // method returns without deleting or logging.
                    if (!Exists(path))
                    {
                        return;
                    }

                    // Directory.Delete without the recursive flag removes only an empty directory.
                    // One that still holds files or subdirectories raises an IOException, which
                    // the catch wraps.
                    Directory.Delete(path);

                    _logger.Info("Deleted directory {DirectoryPath}.", path);
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error deleting directory {path}.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Creates a directory if it does not already exist.
        /// </summary>
        /// <param name="path">Directory path.</param>
        public void Create(string path)
        {
            try
            {
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    // Directory.Exists is called directly here rather than through Exists, so no
                    // nested session is opened.
                    if (!Directory.Exists(path))
                    {
                        // CreateDirectory also creates any missing parent directories. A path such
                        // as \\srv\data\a\b works even when a does not exist yet.
                        Directory.CreateDirectory(path);
                        _logger.Info("Created directory {DirectoryPath}.", path);
                    }
                    else
                    {
                        _logger.Trace("Directory {DirectoryPath} does not exist.", path);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error creating directory {path}.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Yields the contained files of a directory not considering subdirectories.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <returns>Directory file paths.</returns>
        public IEnumerable<string> GetFiles(string path)
        {
            try
            {
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    // A missing directory yields null, not an empty sequence, so callers must
                    // check for null before enumerating. An existing but empty directory yields an
                    // array of length zero.
                    if (!Exists(path))
                    {
                        return null;
                    }

                    // Only the top level is read. Each entry is the path argument joined with a
                    // file name, so a relative path argument gives relative entries.
                    string[] result = Directory.GetFiles(path);

                    _logger.Info("Found {FilesCnt} files in directory {DirectoryPath}.", result.Length, path);
                    return result;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting files from directory {path}.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Yields the contained files matching a specific search pattern of a directory not
        /// considering subdirectories.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <param name="searchPattern">
        /// Search pattern to filter the files.
        /// </param>
        /// <returns>Directory file paths.</returns>
        public IEnumerable<string> GetFiles(string path, string searchPattern)
        {
            try
            {
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    if (!Exists(path))
                    {
                        // Same null-for-missing rule as the unfiltered overload.
                        return null;
                    }

                    // The pattern accepts the * and ? wildcards, for example *.csv. A pattern that
                    // GetFiles rejects throws, and the catch wraps it.
                    string[] result = Directory.GetFiles(path, searchPattern);

                    _logger.Info("Found {FilesCnt} files matching pattern {FilesSearchPattern} " + "in directory {DirectoryPath}.", result.Length, searchPattern, path);
                    return result;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting files matching pattern {searchPattern} from directory {path}.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Yields the contained directories of a directory not considering subdirectories.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <returns>Directory file paths.</returns>
        public IEnumerable<string> GetSubdirectories(string path)
        {
            try
            {
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    if (!Exists(path))
                    {
                        // Same null-for-missing rule as GetFiles.
                        return null;
                    }

                    // Only direct children are returned; their own subdirectories are not
                    // searched.
                    string[] result = Directory.GetDirectories(path);

                    _logger.Info("Found {SubdirectoriesCnt} subdirectories in directory {DirectoryPath}.", result.Length, path);
                    return result;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting subdirectories from directory {path}.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Yields the contained directories matching a specific search pattern of a directory
        /// not considering subdirectories.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <param name="searchPattern">
        /// Search pattern to filter the subdirectories.
        /// </param>
        /// <returns>Directory subdirectory paths.</returns>
        public IEnumerable<string> GetSubdirectories(string path, string searchPattern)
        {
            try
            {
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    if (!Exists(path))
                    {
                        return null;
                    }

                    // The pattern is matched against directory names only, with the same * and ?
                    // wildcards as the file overload.
                    string[] result = Directory.GetDirectories(path, searchPattern);

                    _logger.Info("Found {SubdirectoriesCnt} files matching pattern {SubdirectoriesSearchPattern} in directory {DirectoryPath}.", result.Length, searchPattern, path);
                    return result;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting subdirectories matching pattern {searchPattern} from directory {path}.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Yields the contained files and subdirectories of a directory not considering
        /// subdirectories.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <returns>Subdirectory file paths.</returns>
        public IEnumerable<string> GetFilesAndSubdirectories(string path)
        {
            try
            {
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    if (!Exists(path))
                    {
                        return null;
                    }

                    // Files and directories are read in two separate calls, so the list holds all
                    // files first, then all directories. With 3 files and 2 subdirectories the
                    // result has 5 entries, the first 3 being files. A change in the directory
                    // between the two calls can show up in only one part.
                    List<string> result = new List<string>();
                    result.AddRange(Directory.GetFiles(path));
                    result.AddRange(Directory.GetDirectories(path));

                    _logger.Info("Found {SubitemsCnt} files and subdirectories in directory {DirectoryPath}.", result.Count, path);
                    return result;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting files and subdirectories from directory {path}.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Yields the name part of the file path.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <returns>Directory name.</returns>
        public string GetName(string path)
        {
            try
            {
                // A share session is opened although the name is computed from the string alone,
                // so an unreachable share still makes this call throw.
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    _logger.Trace("Getting name from path {DirectoryPath}.", path);
                    // LastIndexOfAny finds the last forward or backward slash, and adding 1 starts
                    // just after it. For \\srv\share\logs the result is logs. A path with no slash
                    // gives -1 + 1 = 0 and is returned whole, and a trailing slash gives an empty
                    // string.
                    return path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting name of directory {path}.", e);
            }
        }

        //------------------------------------------------------------------------------
        // Private members

        /// <summary>
        /// Custom logger for the class DirectoryOperations.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Network file system connection.
        /// </summary>
        private readonly FileShareConnection _connection;
        //------------------------------------------------------------------------------
    }
}
