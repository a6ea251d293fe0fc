/*
 * Path-level operations that accept either a file or a directory. Each public method is wrapped in
 * an Impersonator scope from the connection and rewraps failures in an Exception that names the
 * path. Delete chooses its work based on whether the path is a directory or a file, and for
 * directories it can remove a whole tree through the private static helpers. Those helpers open no
 * scope of their own and run inside the caller's. The remaining methods are thin wrappers over
 * System.IO.Path.
 */
using System;
using System.IO;
using Serilog;
using Fenleno.ExtensionKit.Common.Disk;
using Fenleno.ExtensionKit.Common.FileTransfer;

namespace Fenleno.ExtensionKit.Common.LocalFileTransfer
{
    public class PathOperations : IPathOperations
    {
        private readonly LocalFileSystemConnection _connection;

        public PathOperations(LocalFileSystemConnection connection)
        {
            _connection = connection;
        }

        public bool Exists(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    // Returns true for either kind of entry; a path that names neither returns
                    // false.
                    if (Directory.Exists(path) || File.Exists(path))
                    {
                        Log.Verbose("Path {Path} exists.", path);
                        return true;
                    }

                    Log.Verbose("Path {Path} does not exist.", path);
                    return false;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error checking if path " + path + " exists.", e);
            }
        }

        public void Delete(string path, bool recursive = false)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    // The directory test comes first. A path that is neither a directory nor a
                    // file is ignored, with no error and no log entry.
                    if (Directory.Exists(path))
                    {
                        DeleteDirectory(path, recursive);
                    }
                    else if (File.Exists(path))
                    {
                        DeleteFile(path);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error deleting path " + path + ".", e);
            }
        }

        private static void DeleteDirectory(string path, bool recursive)
        {
            // Non-recursive mode goes straight to the single-directory delete, which throws if the
            // directory is not empty.
            if (!recursive)
            {
                DeleteDirectory(path);
                return;
            }

            // The order matters because Directory.Delete without recursion needs an empty
            // directory: first every file in the whole tree, then each immediate subdirectory by
            // recursion, then the directory itself. For root\a.txt and root\sub\b.txt, this loop
            // deletes both files, the next recursion finds root\sub empty and deletes it, and then
            // root is deleted.
            foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                DeleteFile(file);
            }

            foreach (var directory in Directory.GetDirectories(path))
            {
                DeleteDirectory(directory, true);
            }

            DeleteDirectory(path);
        }

        private static void DeleteDirectory(string path)
        {
            Directory.Delete(path);

            Log.Information("Deleted directory {DirectoryPath}.", path);
        }

        private static void DeleteFile(string path)
        {
            File.Delete(path);

            // Individual file deletions log at Verbose, while directory deletions log at
            // Information.
            Log.Verbose("Deleted file {FilePath}.", path);
        }

        public string GetFullPath(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    // A relative path is resolved against the process's current working directory.
                    return Path.GetFullPath(path);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error getting full path of " + path + ".", e);
            }
        }

        public string GetExtension(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    // The result includes the leading period, so "report.csv" gives ".csv". A name
                    // without an extension gives an empty string.
                    return Path.GetExtension(path);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error getting extension from path " + path + ".", e);
            }
        }

        public string GetFileNameWithoutExtension(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    // For example, C:\in\report.csv gives "report".
                    return Path.GetFileNameWithoutExtension(path);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error getting filename without extension from path " + path + ".", e);
            }
        }

        public string Combine(params string[] paths)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    // A null array is treated as no segments, for which Path.Combine returns an
                    // empty string. A later rooted segment discards the ones before it, so C:\a
                    // followed by D:\b gives D:\b.
                    return Path.Combine(paths ?? new string[0]);
                }
            }
            catch (Exception e)
            {
                // string.Join writes null elements as empty text, so the message can still be
                // built when the array holds nulls.
                throw new Exception(
                    "Error combining paths [" + string.Join(", ", paths ?? new string[0]) + "].", e);
            }
        }
    }
}
