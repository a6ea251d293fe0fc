/*
 * Wraps the SSH.NET SftpClient taken from an SftpConnection to test, create, delete and list
 * remote directories. The listing methods call Exists first, so a missing path, or one that names
 * a file, gives an empty list instead of a server error. The pattern overloads turn the wildcard
 * into a regular expression with FileHelpers.WildcardToRegex and match it against bare entry
 * names. Each method except the constructor catches any failure and rethrows a plain Exception
 * that names the path and keeps the original as the inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using Renci.SshNet;
using Fenleno.ExtensionKit.Common.FileTransfer;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Sftp
{
    public class DirectoryOperations : IDirectoryOperations
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// SFTP paths use forward slashes whatever the local operating system is, so paths are
        /// split and joined on this character and not on the platform separator.
        /// </summary>
        private const char _directorySeparatorChar = '/';

        /// <summary>
        /// Shared with the SftpConnection that supplied it. This class never connects, disconnects
        /// or disposes it.
        /// </summary>
        private readonly SftpClient _client;

        public DirectoryOperations(SftpConnection operations)
        {
            this._client = operations.Client;
        }

        /// <summary>
        /// Return True if the specified directory exists.
        /// </summary>
        public bool Exists(string path)
        {
            try
            {
                // The client's Exists is also true for files, so Get is called to confirm a
                // directory. That second request is made only when the first one succeeds.
                var result = this._client.Exists(path);
                if (result)
                {
                    result = this._client.Get(path).IsDirectory;
                }
                if (result)
                {
                    Logger.Trace("Directory {DirectoryPath} exists on SFTP server {SftpServer}.", path, this._client.ConnectionInfo.Host);
                }
                else
                {
                    Logger.Trace("Directory {DirectoryPath} does not exist on SFTP server {SftpServer}.", path, this._client.ConnectionInfo.Host);
                }
                return result;
            }
            catch (Exception e)
            {
                // Every failure, including one from the server or connection, comes out as the
                // base Exception type, so callers can only tell causes apart through the inner
                // exception.
                throw new Exception($"Error checking if directory {path} exists on SFTP server.", e);
            }
        }

        /// <summary>
        /// Deletes the specified directory if it exists.
        /// </summary>
        public void Delete(string path)
        {
            try
            {
                // Check if the directory exists before deleting
                if (!this.Exists(path)) return;
                
                this._client.DeleteDirectory(path);
                Logger.Info("Deleted directory {DirectoryPath} from SFTP server {SftpServer}.", path, this._client.ConnectionInfo.Host);
            }
            catch (Exception e)
            {
                throw new Exception($"Error deleting directory {path} from SFTP server.", e);
            }
        }

        public void Create(string path)
        {
            try
            {
                // Each loop pass joins the first i+1 segments, so parents are created before
                // children. For "/a/b" the segments are "", "a" and "b", which give the prefixes
                // "", "/a" and "/a/b". The empty one is skipped, and "/a" and then "/a/b" are
                // created if absent. For a relative "x/y" the prefixes are "x" and "x/y".
                var subdirs = path.Split(_directorySeparatorChar);
                for (int i = 0, ci = subdirs.Length; i < ci; i++)
                {
                    var dir = string.Join(_directorySeparatorChar.ToString(), subdirs, 0, i + 1);
                    // The path "/" splits into two empty segments and yields the prefix "/". The
                    // root is never created, so that prefix is excluded here.
                    if (!string.IsNullOrEmpty(dir) &&
                        dir != _directorySeparatorChar.ToString() &&
                        !this._client.Exists(dir))
                    {
                        Logger.Trace("Creating directory {DirectoryPath} on SFTP server {SftpServer}", path, this._client.ConnectionInfo.Host);
                        this._client.CreateDirectory(dir);
                    }
                }
                // This is logged even when every level already existed and nothing was created.
                Logger.Info("Created directory {DirectoryPath} on SFTP server {SftpServer}.", path, this._client.ConnectionInfo.Host);
            }
            catch (Exception e)
            {
                throw new Exception($"Error creating directory {path} on SFTP server.", e);
            }
        }

        /// <summary>
        /// Returns the list of all files located in the specified directory.
        /// </summary>
        public IEnumerable<string> GetFiles(string path)
        {
            try
            {
                // Every ?. step falls back to a new empty list, so the result is never null.
                // Directories, including "." and "..", are filtered out, and full paths are
                // returned.
                var result = this.Exists(path)
                    ? this._client.ListDirectory(path)?.Where(f => !f.IsDirectory)?.Select(f => f.FullName)?.ToList() ??
                      new List<string>()
                    : new List<string>();
                Logger.Trace("Found {FilesCnt} files in directory {DirectoryPath} on SFTP server {SftpServer}.", result.Count, path, this._client.ConnectionInfo.Host);
                return result;
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting files from directory {path} on SFTP server.", e);
            }
        }

        /// <summary>
        /// Returns the list of all files located in the specified directory that match the specified filter.
        /// </summary>
        public IEnumerable<string> GetFiles(string path, string searchPattern)
        {
            try
            {
                // If the conversion gives null, this method returns null and not an empty list, so
                // callers must handle both.
                var regexSearchPattern = FileHelpers.WildcardToRegex(searchPattern);
                if (regexSearchPattern == null)
                {
                    return null;
                }

                var result = this.Exists(path)
                    ? this._client.ListDirectory(path)?.Where(f => !f.IsDirectory)
                        ?.Where(f => Regex.IsMatch(f.Name, regexSearchPattern, RegexOptions.None, TimeSpan.FromMinutes(1)))
                        ?.Select(f => f.FullName)?.ToList() ?? new List<string>()
                    : new List<string>();

                Logger.Trace("Found {FilesCnt} files matching pattern {FilesSearchPattern} in directory {DirectoryPath} on SFTP server {SftpServer}.", result.Count, searchPattern, path, this._client.ConnectionInfo.Host);

                return result;
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting files matching pattern {searchPattern} from directory {path} on SFTP server.", e);
            }
        }

        /// <summary>
        /// Returns the list of all subdirectories located in the specified directory.
        /// </summary>
        public IEnumerable<string> GetSubdirectories(string path)
        {
            try
            {
                var result = this.Exists(path)
                    ? this._client.ListDirectory(path)?.Where(f => f.IsDirectory && f.Name != "." && f.Name != "..")?.Select(f => f.FullName)?.ToList() ??
                      new List<string>()
                    : new List<string>();

                Logger.Trace("Found {SubdirectoriesCnt} subdirectories in directory {DirectoryPath} on SFTP server {SftpServer}.", result.Count, path, this._client.ConnectionInfo.Host);

                return result;
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting subdirectories from directory {path} on SFTP server.", e);
            }
        }

        /// <summary>
        /// Returns the list of all subdirectories located in the specified directory that match the specified filter.
        /// </summary>
        public IEnumerable<string> GetSubdirectories(string path, string searchPattern)
        {
            try
            {
                // As with GetFiles, a null from the conversion makes the result null instead of
                // empty.
                var regexSearchPattern = FileHelpers.WildcardToRegex(searchPattern);
                if (regexSearchPattern == null)
                {
                    return null;
                }

                var result = this.Exists(path)
                    ? this._client.ListDirectory(path)?.Where(f => f.IsDirectory && f.Name != "." && f.Name != "..")
                        ?.Where(f => Regex.IsMatch(f.Name, regexSearchPattern, RegexOptions.None,
                            TimeSpan.FromMinutes(1)))?.Select(f => f.FullName)?.ToList() ?? new List<string>()
                    : new List<string>();

                Logger.Trace("Found {SubdirectoriesCnt} subdirectories matching pattern {SubdirectoriesSearchPattern} in directory {DirectoryPath} on SFTP server {SftpServer}.", result.Count, searchPattern, path, this._client.ConnectionInfo.Host);

                return result;
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting subdirectories matching pattern {searchPattern} from directory {path} on SFTP server.", e);
            }
        }

        /// <summary>
        /// Returns the list of all files and subdirectories located in the specified directory.
        /// </summary>
        public IEnumerable<string> GetFilesAndSubdirectories(string path)
        {
            try
            {
                // The "." and ".." entries that the server returns are left out of the listing.
                var result = this.Exists(path)
                    ? this._client.ListDirectory(path)?.Where(f => f.Name != "." && f.Name != "..")?.Select(f => f.FullName)?.ToList() ?? new List<string>()
                    : new List<string>();

                Logger.Trace("Found {FilesAndSubdirectoriesCnt} files and subdirectories in directory {DirectoryPath} on SFTP server {SftpServer}.", result.Count, path, this._client.ConnectionInfo.Host);

                return result;
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting files and subdirectories from directory {path} on SFTP server.",
                    e);
            }
        }
        
        /// <summary>
        /// Works on the string alone and never contacts the server. It returns the text after the
        /// last '/'. For example "/a/b" gives "b", "/a/b/" gives "", and "b" with no slash gives
        /// "b", because LastIndexOfAny returns -1 and the start becomes 0. A null path throws and
        /// is wrapped like the other errors.
        /// </summary>
        public string GetName(string path)
        {
            try
            {
                return path.Substring(path.LastIndexOfAny(new [] { _directorySeparatorChar }) + 1);
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting name of directory {path} on SFTP server.", e);
            }
        }
    }
}
