/*
 * File-level operations on the local file system, built the same way as the directory counterpart:
 * each public method runs inside an Impersonator scope made from the connection's credentials,
 * logs through Serilog, and rewraps any failure in an Exception naming the file. The three Create
 * overloads share an overwrite flag that defaults to true. The read methods return null instead of
 * throwing when the file is missing. Exists is reused by the other methods and opens its own
 * nested scope.
 */
using System;
using System.IO;
using Serilog;
using Fenleno.ExtensionKit.Common.Disk;
using Fenleno.ExtensionKit.Common.FileTransfer;

namespace Fenleno.ExtensionKit.Common.LocalFileTransfer
{
    public class FileOperations : IFileOperations
    {
        private readonly LocalFileSystemConnection _connection;

        public FileOperations(LocalFileSystemConnection connection)
        {
            _connection = connection;
        }

        public bool Exists(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    if (File.Exists(path))
                    {
                        Log.Verbose("File {FilePath} exists.", path);
                        return true;
                    }

                    Log.Verbose("File {FilePath} does not exist.", path);
                    return false;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error checking if file " + path + " exists.", e);
            }
        }

        public void Delete(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    // Deleting a missing file is a no-op with no log entry.
                    if (!Exists(path))
                    {
                        return;
                    }

                    File.Delete(path);

                    Log.Information("Deleted file {FilePath} .", path);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error deleting file " + path + ".", e);
            }
        }

        public void Create(string path, bool overwrite = true)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    // With overwrite false, an existing file is left untouched and the call
                    // returns silently. With the default of true, the file is replaced.
                    if (Exists(path) && !overwrite)
                    {
                        return;
                    }

                    // File.Create creates the file or truncates an existing one to zero bytes.
                    // Disposing the returned stream at once releases the handle, so the file is
                    // not left open.
                    File.Create(path).Dispose();

                    Log.Information("Created empty file {FilePath} .", path);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error creating empty file " + path + ".", e);
            }
        }

        public void Create(string path, byte[] contents, bool overwrite = true)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    if (Exists(path) && !overwrite)
                    {
                        return;
                    }

                    // Writes the whole array and replaces any previous content. An empty array
                    // gives a zero-byte file.
                    File.WriteAllBytes(path, contents);

                    Log.Information("Created file {FilePath} .", path);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error creating file " + path + ".", e);
            }
        }

        public void Create(string path, string contents, bool overwrite = true)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    if (Exists(path) && !overwrite)
                    {
                        return;
                    }

                    // WriteAllText without an encoding argument writes UTF-8 without a byte order
                    // mark.
                    File.WriteAllText(path, contents);

                    Log.Information("Created textual file {FilePath} .", path);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error creating textual file " + path + ".", e);
            }
        }

        public string ReadText(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    if (!Exists(path))
                    {
                        // Null means the file is missing. An existing empty file returns an empty
                        // string.
                        return null;
                    }

                    var contents = File.ReadAllText(path);

                    Log.Information("Got text contents of file {FilePath}.", path);

                    return contents;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error getting text contents of file " + path + ".", e);
            }
        }

        public byte[] ReadBytes(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    if (!Exists(path))
                    {
                        return null;
                    }

                    var bytes = File.ReadAllBytes(path);

                    // This logs at Debug, whereas ReadText logs at Information.
                    Log.Debug("Got contents of file {FilePath}.", path);

                    return bytes;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error getting contents of file " + path + ".", e);
            }
        }

        public string GetFileName(string path)
        {
            try
            {
                using (new Impersonator(_connection.Domain, _connection.Username, _connection.Password))
                {
                    // Uses the same separator split as DirectoryOperations.GetName:
                    // C:\in\report.csv gives "report.csv", and a path with no / or \ comes back
                    // unchanged.
                    return path.Substring(path.LastIndexOfAny(new[] {'/', '\\'}) + 1);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error getting filename of file " + path + ".", e);
            }
        }
    }
}
