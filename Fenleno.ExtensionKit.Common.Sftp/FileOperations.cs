/*
 * Carries out file-level work on a remote SFTP server through the SftpClient taken from an
 * already-connected SftpConnection. Every delete, read and create first asks Exists, which counts
 * only regular files, so a directory at the path is treated as missing. Most methods rethrow
 * failures as a plain Exception that names the path, keeping the library error as the inner
 * exception.
 */
using NLog;
using Renci.SshNet;
using System;
using System.IO;
using Fenleno.ExtensionKit.Common.FileTransfer;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Sftp
{
    public class FileOperations : IFileOperations
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This is the same client the SftpConnection holds, so disposing that connection leaves
        /// this instance unable to reach the server.
        /// </summary>
        private readonly SftpClient Client;

        public FileOperations(SftpConnection operations)
        {
            Client = operations.Client;
        }

        #region IFileOperations implementation

        /// <summary>
        /// Client.Exists is also true for directories, so the entry is stat'ed and only a regular
        /// file counts. The short-circuit &amp;&amp; means Get runs only when the path exists.
        /// </summary>
        public bool Exists(string path)
        {
            try
            {
                var exists = Client.Exists(path);

                if (exists && Client.Get(path).IsRegularFile)
                {
                    _logger.Trace("File {FilePath} exists on SFTP server {SftpServer}.", path, Client.ConnectionInfo.Host);

                    return true;
                }
                else
                {
                    _logger.Trace("File {FilePath} does not exist on SFTP server {SftpServer}.", path, Client.ConnectionInfo.Host);

                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error checking if file {path} exists on SFTP server.", ex);
            }
        }

        public void Delete(string path)
        {
            try
            {
                // A missing path or a directory returns quietly without logging, so deleting twice
                // is harmless.
                if (!Exists(path)) return; // File already deleted

                Client.DeleteFile(path);

                _logger.Info("Deleted file {FilePath} from SFTP server {SftpServer}.", path, Client.ConnectionInfo.Host);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error deleting file {path} from SFTP server.", ex);
            }
        }

        /// <summary>
        /// Client.Create creates or truncates the file, and disposing the returned stream at once
        /// leaves it empty. Unlike the other overloads, errors here are not wrapped.
        /// </summary>
        public void Create(string path, bool overwrite = true)
        {
            // With overwrite false and an existing file, nothing is written or logged.
            if (Exists(path) && !overwrite) return; // File already exists

            using (Client.Create(path)) { }

            _logger.Info("Created empty file {FilePath} on SFTP server {SftpServer}.", path, Client.ConnectionInfo.Host);
        }

        public void Create(string path, byte[] contents, bool overwrite = true)
        {
            try
            {
                if (Exists(path) && !overwrite) return; // File already exists

                using (var stream = new MemoryStream(contents))
                {
                    // overwrite is passed on as well, so with overwrite false the upload itself
                    // refuses to replace a file that appears after the Exists check.
                    Client.UploadFile(stream, path, overwrite);
                }

                _logger.Info("Created file {FilePath} on SFTP server {SftpServer}.", path, Client.ConnectionInfo.Host);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error creating file {path} on SFTP server.", ex);
            }
        }

        public void Create(string path, string text, bool overwrite = true)
        {
            try
            {
                if (Exists(path) && !overwrite) return; // File already exists

                using (var stream = text.ToStream())
                {
                    Client.UploadFile(stream, path, overwrite);
                }

                _logger.Info("Created textual file {FilePath} on SFTP server {SftpServer}.", path, Client.ConnectionInfo.Host);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error creating file {path} on SFTP server.", ex);
            }
        }

        public string ReadText(string path)
        {
            try
            {
                // A missing file or a directory gives null rather than an exception, so callers
                // must check for null.
                if (!Exists(path)) return null; // File does not exist

                var contents = Client.ReadAllText(path);

                _logger.Info("Got text contents of file {FilePath} from SFTP server {SftpServer}.", path, Client.ConnectionInfo.Host);

                return contents;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error fetching text contents of file {path} from SFTP server.", ex);
            }
        }

        public byte[] ReadBytes(string path)
        {
            try
            {
                if (!Exists(path)) return null; // File does not exist

                var contents = Client.ReadAllBytes(path);

                _logger.Trace("Got contents of file {FilePath} from SFTP server {SftpServer}.", path, Client.ConnectionInfo.Host);

                return contents;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error fetching file {path} from SFTP server.", ex);
            }
        }

        public string GetFileName(string path)
        {
            try
            {
                // LastIndexOfAny returns -1 when there is no separator, and adding 1 gives 0, so
                // the whole path is returned. For example, "in/a.csv" gives "a.csv", "a.csv" stays
                // "a.csv", and "in/" gives an empty string. Forward slashes and backslashes both
                // count as separators.
                var fileName = path.Substring(path.LastIndexOfAny(new char[] { '/', '\\' }) + 1);

                _logger.Trace("Got filename {Filename} from path {FilePath}.", fileName, path);

                return fileName;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting filename of file {path} from SFTP server.", ex);
            }
        }

        #endregion
    }
}
