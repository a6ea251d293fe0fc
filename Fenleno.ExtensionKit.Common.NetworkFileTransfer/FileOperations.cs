/*
 * Checks, deletes, creates, reads and names files on a network file share. Each public method
 * opens a NetworkShareAccesser session from the stored FileShareConnection for the length of its
 * work. Delete, the Create overloads and the read methods call Exists inside that session, which
 * nests a second session to the same server. Missing files are not errors: Delete does nothing and
 * the read methods return null. Failures are rethrown as a plain Exception naming the path, with
 * the cause as its inner exception.
 */
using System;
using System.IO;
using NLog;
using Fenleno.ExtensionKit.Common.FileTransfer;

namespace Fenleno.ExtensionKit.Common.NetworkFileTransfer
{
    /// <summary>
    /// Class for performing operations with files on the file system.
    /// </summary>
    public class FileOperations : IFileOperations
    {
        //------------------------------------------------------------------------------

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connection">Network file system connection.</param>
        public FileOperations(FileShareConnection connection)
        {
            // No null check is made; a null connection fails on the first operation when its Path
            // is read, and the method wraps that error.
            _connection = connection;
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Check if a file exists.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <returns>Flag whether the file exists.</returns>
        public bool Exists(string path)
        {
            try
            {
                // The session connects to the server in _connection.Path, or \\localhost when that
                // Path is not a UNC path, regardless of the path argument.
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    // File.Exists returns false for a directory and for any path it cannot check.
                    // Only session failures normally reach the catch.
                    if (File.Exists(path))
                    {
                        _logger.Trace("File {FilePath} exists.", path);
                        return true;
                    }
                    else
                    {
                        _logger.Trace("File {FilePath} does not exist.", path);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error checking if file {path} exists.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Delete a file.
        /// </summary>
        /// <param name="path">File path.</param>
        public void Delete(string path)
        {
            try
            {
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    // The nested Exists call opens its own session, and its errors arrive here
                    // already wrapped once. A missing file ends the call silently.
                    if (!Exists(path))
                    {
                        return;
                    }

                    // File.Delete removes only a file; a file held open elsewhere raises an
                    // IOException, which is wrapped below.
                    File.Delete(path);

                    _logger.Info("Deleted file {FilePath} .", path);
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error deleting file {path}.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Creates or overwrites an empty file.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <param name="overwrite">Flag to indicate whether to overwrite.</param>
        public void Create(string path, bool overwrite = true)
        {
            try
            {
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    // With overwrite false and an existing file, the method returns without
                    // touching the file or logging. Otherwise an existing file is truncated: a 2
                    // KB file with overwrite true ends up at 0 bytes.
                    if (Exists(path) && !overwrite)
                    {
                        return;
                    }

                    // File.Create returns an open FileStream. Disposing it at once releases the
                    // handle so the empty file is not left locked.
                    File.Create(path).Dispose();

                    _logger.Info("Created empty file {FilePath} .", path);
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error creating empty file {path}.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Creates or overwrites a file with binary contents.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <param name="contents">File contents.</param>
        /// <param name="overwrite">Flag to indicate whether to overwrite.</param>
        public void Create(string path, byte[] contents, bool overwrite = true)
        {
            try
            {
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    // Same overwrite rule as the empty-file overload.
                    if (Exists(path) && !overwrite)
                    {
                        return;
                    }

                    // WriteAllBytes replaces the entire contents. A null array throws
                    // ArgumentNullException, which the catch wraps.
                    File.WriteAllBytes(path, contents);

                    _logger.Info("Created file {FilePath} .", path);
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error creating file {path}.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Creates or overwrites a file with textual contents.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <param name="contents">File contents.</param>
        /// <param name="overwrite">Flag to indicate whether to overwrite.</param>
        public void Create(string path, string contents, bool overwrite = true)
        {
            try
            {
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    if (Exists(path) && !overwrite)
                    {
                        return;
                    }

                    // WriteAllText writes UTF-8 without a byte order mark and replaces any
                    // existing contents.
                    File.WriteAllText(path, contents);

                    _logger.Info("Created textual file {FilePath} .", path);
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error creating textual file {path}.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Gets file contents as text.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <returns>Textual file contents.</returns>
        public string ReadText(string path)
        {
            try
            {
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    // Null marks a missing file, while an existing empty file yields an empty
                    // string, so the two cases stay distinguishable.
                    if (!Exists(path))
                    {
                        return null;
                    }

                    // ReadAllText detects the encoding from a byte order mark and falls back to
                    // UTF-8. The whole file is held in memory.
                    string result = File.ReadAllText(path);

                    _logger.Info("Got text contents of file {FilePath}.", path);
                    return result;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting text contents of file {path}.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Gets file contents as bytes.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <returns>Binary file contents.</returns>
        public byte[] ReadBytes(string path)
        {
            try
            {
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    // Null marks a missing file; an existing empty file yields a zero-length
                    // array.
                    if (!Exists(path))
                    {
                        return null;
                    }

                    byte[] result = File.ReadAllBytes(path);

                    _logger.Trace("Got contents of file {FilePath}.", path);
                    return result;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting contents of file {path}.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Yields the name part of the file path.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <returns>File name.</returns>
        public string GetFileName(string path)
        {
            try
            {
                // The session is opened even though only string work follows, so a share failure
                // makes this call throw.
                using (NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password))
                {
                    // Both slash kinds are searched, so //srv/share/a.txt gives a.txt and
                    // \\srv\share/b.txt gives b.txt. A path with no slash is returned whole.
                    string result = path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);

                    _logger.Trace("Got filename {Filename} from path {FilePath}.", result, path);
                    return result;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting filename of file {path}.", e);
            }
        }

        //------------------------------------------------------------------------------
        // Private members

        /// <summary>
        /// Custom logger for the class FileOperations.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Network file system connection.
        /// </summary>
        private readonly FileShareConnection _connection;
        //------------------------------------------------------------------------------
    }
}
