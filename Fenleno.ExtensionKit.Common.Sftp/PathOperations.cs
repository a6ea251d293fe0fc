/*
 * Provides file-system path operations for an SFTP server, using the SSH.NET client held by an
 * SftpConnection. Exists and Delete talk to the server, and their failures are rethrown as a plain
 * Exception that wraps the original. Delete checks Exists first, then removes a single entry or
 * walks a directory tree depth-first. The other members only handle strings: they treat '/' as the
 * one separator and reject '|' and control characters. Combine and IsPathRooted share the
 * invalid-character check.
 */
using NLog;
using System;
using System.Linq;
using Fenleno.ExtensionKit.Common.FileTransfer;

namespace Fenleno.ExtensionKit.Common.Sftp
{
    public class PathOperations : IPathOperations
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const char DirectorySeparatorChar = '/';

        /// <summary>
        /// Taken from the connection passed to the constructor; every server call in this class
        /// goes through this client.
        /// </summary>
        private readonly Renci.SshNet.SftpClient SftpClient;

        public PathOperations(SftpConnection operations)
        {
            SftpClient = operations.Client;
        }

        public bool Exists(string path)
        {
            try
            {
                bool exists = SftpClient.Exists(path);
                if(exists)
                {
                    Logger.Trace("Path {Path} exists on SFTP server {SftpServer}.", path, SftpClient.ConnectionInfo.Host);
                }
                else
                {
                    Logger.Trace("Path {Path} does not exist on SFTP server {SftpServer}.", path, SftpClient.ConnectionInfo.Host);
                }

                return exists;
            }
            catch(Exception ex)
            {
                // Any client failure, not only a missing path, ends up here, so callers see a
                // single exception type with the cause as its inner exception.
                throw new Exception("Error checking if path " + path + " exists on SFTP server.", ex);
            }
        }

        public void Delete(string path, bool recursive = false)
        {
            try
            {
                // A path that does not exist is silently ignored. An exception from Exists is
                // wrapped a second time by the catch below.
                if(Exists(path))
                {
                    if(recursive)
                    {
                        DeleteRecursive(path);
                    }
                    else
                    {
                        SftpClient.Delete(path);
                        Logger.Info("Deleted path {Path} from SFTP server {SftpServer}.", path, SftpClient.ConnectionInfo.Host);
                    }
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Error deleting path " + path + " from SFTP server.", ex);
            }
        }

        /// <summary>
        /// Lists and deletes every entry under a directory before the directory itself. For "/d"
        /// holding "/d/a.txt" and "/d/s/b.txt", it deletes b.txt, then s, then a.txt, then d.
        /// </summary>
        private void DeleteRecursive(string path)
        {
            // delete child first
            if(SftpClient.Get(path).IsDirectory)
            {
                foreach(var file in SftpClient.ListDirectory(path))
                {
                    // The listing can include these self and parent entries; recursing into them
                    // would revisit the same directory or climb out of the tree.
                    if(file.Name == "." || file.Name == "..")
                    {
                        continue;
                    }

                    DeleteRecursive(file.FullName);
                }

                SftpClient.Delete(path);
                Logger.Info("Deleted directory {Path} from SFTP server {SftpServer}.", path, SftpClient.ConnectionInfo.Host);
            }
            else
            {
                SftpClient.Delete(path);
                Logger.Info("Deleted file {FilePath} from SFTP server {SftpServer}.", path, SftpClient.ConnectionInfo.Host);
            }
        }

        public string GetFullPath(string path)
        {
            // Returns the input unchanged; no server lookup or normalisation is done.
            return path;
        }

        public string GetExtension(string path)
        {
            // Only the file name is looked at, so "a.b/c" gives an empty string, as does a name
            // without a dot; the extension is returned without its dot, e.g. "dir/report.pdf"
            // gives "pdf".
            var filename = path.Substring(path.LastIndexOf(DirectorySeparatorChar) + 1);
            return filename.Contains('.') ? filename.Substring(filename.LastIndexOfAny(new char[] { '.' }) + 1) : string.Empty;
        }

        public string GetFileNameWithoutExtension(string path)
        {
            // LastIndexOf gives -1 when there is no '/', so adding 1 starts at 0 and keeps the
            // whole string.
            var filename = path.Substring(path.LastIndexOf(DirectorySeparatorChar) + 1);
            // Cuts at the last dot, the one GetExtension starts after, so "dir/report.v2.pdf"
            // gives "report.v2", and a name starting with its only dot gives an empty string.
            return filename.Contains('.') ? filename.Substring(0, filename.LastIndexOf('.')) : filename;
        }

        public string Combine(params string[] paths)
        {
            if(paths == null)
            {
                throw new ArgumentNullException(nameof(paths));
            }

            // Index of the last rooted, non-empty part; everything before it is dropped.
            int firstComponent = 0;

            for(int i = 0; i < paths.Length; i++)
            {
                // Nulls are rejected here, so the second loop can read Length without checking.
                if(paths[i] == null)
                {
                    throw new ArgumentNullException(nameof(paths));
                }

                if(paths[i].Length == 0)
                {
                    continue;
                }

                CheckInvalidPathChars(paths[i]);

                if(IsPathRooted(paths[i]))
                {
                    firstComponent = i;
                }
            }

            var sb = new System.Text.StringBuilder();

            // Example: ("a", "/b", "", "c") picks index 1 and skips the empty part, giving "/b/c".
            // ("x/", "y") gives "x/y" with no doubled '/'.
            for(int i = firstComponent; i < paths.Length; i++)
            {
                if(paths[i].Length == 0)
                {
                    continue;
                }

                if(sb.Length == 0)
                {
                    sb.Append(paths[i]);
                }
                else
                {
                    // A separator is added only when the text built so far does not already end in
                    // '/'.
                    if(!IsDirectoryOrVolumeSeparator(sb[sb.Length - 1]))
                    {
                        sb.Append(DirectorySeparatorChar);
                    }

                    sb.Append(paths[i]);
                }
            }

            // Logged at Info level on every call, because this method makes no server call.
            Logger.Info("Combined paths to {CombinedPath}.", sb.ToString());

            return sb.ToString();
        }

        public static bool IsPathRooted(string path)
        {
            if(path == null)
            {
                return false;
            }

            int length = path.Length;

            CheckInvalidPathChars(path);

            // A leading '/' or a drive letter followed by ':' counts as rooted, so "c/x" is
            // relative. Throws for invalid characters even though null returns false.
            return ((length >= 1) && IsDirectorySeparator(path[0]))
                    || ((length >= 2) && IsValidDriveChar(path[0])
                        && (path[1] == ':'));
        }

        internal static void CheckInvalidPathChars(string path)
        {
            if(path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            if(PathOperations.HasIllegalCharacters(path))
            {
                throw new ArgumentException("Path contains invalid characters", nameof(path));
            }
        }

        /// <summary>
        /// Returns true for '|' and for any character code from 0 through 31, which includes tab
        /// and newline. All other characters pass.
        /// </summary>
        internal static bool HasIllegalCharacters(string path)
        {
            for(int i = 0; i < path.Length; i++)
            {
                var c = path[i];

                switch(c)
                {
                    case '|':
                    case (char)0:
                        return true;
                    default:
                        if(c <= 31)
                        {
                            return true;
                        }

                        break;
                }
            }

            return false;
        }

        internal static bool IsDirectoryOrVolumeSeparator(char ch)
        {
            // Both tests compare against '/', so '/' is the only character that returns true.
            return IsDirectorySeparator(ch) || DirectorySeparatorChar == ch;
        }

        internal static bool IsDirectorySeparator(char c)
        {
            return c == DirectorySeparatorChar;
        }

        internal static bool IsValidDriveChar(char value)
        {
            // Only ASCII letters count, so a path such as "1:" is not rooted.
            return ((value >= 'A' && value <= 'Z') || (value >= 'a' && value <= 'z'));
        }
    }
}
