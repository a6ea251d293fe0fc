/*
 * Answers existence, deletion and path-string queries for paths on a network file share, using the
 * credentials of one FileShareConnection kept for the object's lifetime. Every public method
 * except Combine opens share access with those credentials before touching the path and disposes
 * it when the method returns, so no access carries over between calls. Failures are rethrown as a
 * plain Exception naming the path, with the original kept as the inner exception. Delete picks a
 * private helper, which runs inside the access that Delete opened.
 */
using System;
using System.IO;
using System.Linq;
using NLog;
using Fenleno.ExtensionKit.Common.FileTransfer;

namespace Fenleno.ExtensionKit.Common.NetworkFileTransfer
{
    public class PathOperations : IPathOperations
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Supplies the share path, domain and credentials on every call to
        /// NetworkShareAccesser.Access; set once in the constructor.
        /// </summary>
        private readonly FileShareConnection _connection;

        public PathOperations(FileShareConnection connection)
        {
            _connection = connection;
        }

        public bool Exists(string path)
        {
            try
            {
                // Disposed when the method returns, so both existence checks below run while the
                // share access is open.
                using var networkConnection = NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password);
                // A path counts as existing whether it names a directory or a file.
                if (Directory.Exists(path) || File.Exists(path))
                {
                    Log.Trace("Path {Path} exists.", path);
                    return true;
                } 
                else
                {
                    Log.Trace("Path {Path} does not exist.", path);
                    return false;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error checking if path {path} exists.", e);
            }
        }

        public void Delete(string path, bool recursive = false)
        {
            try
            {
                using var networkConnection = NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username,
                    _connection.Password);
                // The directory check comes first, and a path that is neither is only logged, so
                // deleting a missing path is not an error.
                if (Directory.Exists(path))
                {
                    Log.Trace("Deleting directory {DirectoryPath}.", path);
                    DeleteDirectory(path, recursive);
                } 
                else if (File.Exists(path))
                {
                    Log.Trace("Deleting file {FilePath}.", path);
                    DeleteFile(path);
                }
                else
                {
                    Log.Trace("Path {Path} does not exist.", path);
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error deleting path {path}.", e);
            }
        }

        /// <summary>
        /// When recursive is false, only an empty directory can be removed, because
        /// Directory.Delete without its recursive flag throws on a non-empty directory.
        /// </summary>
        private static void DeleteDirectory(string path, bool recursive)
        {
            if (!recursive)
            {
                DeleteDirectory(path);
                return;
            }

            // Every file in the whole tree is removed first, so the recursive calls below find
            // only empty directories.
            var files = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
            for (var i = 0; i < files.Length; i++)
                DeleteFile(files[i]);

            // Each immediate subdirectory is then removed bottom-up before path itself. For root
            // holding a file and a/b holding a file: both files go, then the call for a removes b
            // and then a, and finally root is removed.
            var subDirectories = Directory.GetDirectories(path);
            for (var i = 0; i < subDirectories.Length; i++)
                DeleteDirectory(subDirectories[i], true);

            DeleteDirectory(path);
        }

        private static void DeleteDirectory(string path)
        {
            Directory.Delete(path);
            Log.Info("Deleted directory {DirectoryPath}.", path);
        }

        private static void DeleteFile(string path)
        {
            File.Delete(path);
            Log.Trace("Deleted file {FilePath}.", path);
        }

        public string GetFullPath(string path)
        {
            try
            {
                using var networkConnection =
                    NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password);
                Log.Trace("Getting full path for {Path}.", path);
                // Path.GetFullPath only works on the string, resolving a relative path against the
                // process's current directory and not checking existence.
                return Path.GetFullPath(path);
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting full path of {path}.", e);
            }
        }

        public string GetExtension(string path)
        {
            try
            {
                using var networkConnection =
                    NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password);
                Log.Trace("Getting extension for {Path}.", path);
                // Includes the leading dot, so "report.csv" gives ".csv"; a name without an
                // extension gives an empty string.
                return Path.GetExtension(path);
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting extension from path {path}.", e);
            }
        }

        public string GetFileNameWithoutExtension(string path)
        {
            try
            {
                using var networkConnection =
                    NetworkShareAccesser.Access(_connection.Path, _connection.Domain, _connection.Username, _connection.Password);
                Log.Trace("Getting filename without extension for {Path}.", path);
                // For "docs\report.csv" this gives "report".
                return Path.GetFileNameWithoutExtension(path);
            }
            catch (Exception e)
            {
                throw new Exception($"Error getting filename without extension from path {path}.", e);
            }
        }

        public string Combine(params string[] paths)
        {
            // Null or empty input returns null instead of a path, and no share access is opened in
            // this method.
            if (paths?.Any() != true)
                return null;

            try
            {
                // Path.Combine throws on a null element; that error is rethrown with all parts
                // listed.
                return Path.Combine(paths ?? new string[0]);
            }
            catch (Exception e)
            {
                throw new Exception($"Error combining paths [{string.Join(", ", paths ?? new string[0])}].", e);
            }
        }
    }
}
