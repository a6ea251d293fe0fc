// Stand-in for Aspose.Zip (Aspose's archive library), namespace Aspose.Zip: the zip Archive and its load
// options. Zip files without a password are written and read with System.IO.Compression; with a
// password (traditional ZipCrypto, AES-128, AES-256) with the served SharpZipLib package. AES-192 is not
// offered by SharpZipLib and throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Aspose.Zip.Saving;
using SzEntry = ICSharpCode.SharpZipLib.Zip.ZipEntry;
using SzFile = ICSharpCode.SharpZipLib.Zip.ZipFile;
using SzOutput = ICSharpCode.SharpZipLib.Zip.ZipOutputStream;

namespace Aspose.Zip
{
    /// <summary>Options for opening an existing zip archive.</summary>
    public partial class ArchiveLoadOptions
    {
        /// <summary>Password of encrypted entries.</summary>
        public string DecryptionPassword { get; set; }
    }

    /// <summary>A zip archive: either new (entries added, then saved) or opened from a file (extracted).</summary>
    public partial class Archive : IDisposable
    {
        readonly ArchiveEntrySettings _newEntrySettings;
        readonly string _sourcePath;
        readonly ArchiveLoadOptions _loadOptions;
        readonly List<PendingEntry> _entries = new List<PendingEntry>();
        bool _disposed;

        /// <summary>A new, empty archive whose entries get <paramref name="newEntrySettings"/>.</summary>
        public Archive(ArchiveEntrySettings newEntrySettings = null)
        {
            _newEntrySettings = newEntrySettings ?? new ArchiveEntrySettings();
        }

        /// <summary>Opens the zip file at <paramref name="path"/>.</summary>
        public Archive(string path, ArchiveLoadOptions loadOptions = null, ArchiveEntrySettings newEntrySettings = null)
            : this(newEntrySettings)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (!File.Exists(path)) throw new FileNotFoundException("Archive not found.", path);
            _sourcePath = Path.GetFullPath(path);
            _loadOptions = loadOptions ?? new ArchiveLoadOptions();
        }

        /// <summary>Adds the files of a folder (recursively), under the folder's name unless told otherwise.</summary>
        public Archive CreateEntries(string sourceDirectory, bool includeRootDirectory = true)
            => CreateEntries(new DirectoryInfo(sourceDirectory ?? throw new ArgumentNullException(nameof(sourceDirectory))), includeRootDirectory);

        public Archive CreateEntries(DirectoryInfo directory, bool includeRootDirectory = true)
        {
            CheckNotDisposed();
            _entries.AddRange(ArchiveHelpers.Collect(directory, includeRootDirectory));
            return this;
        }

        /// <summary>Adds one file under <paramref name="name"/>.</summary>
        public void CreateEntry(string name, string path)
        {
            CheckNotDisposed();
            if (!File.Exists(path)) throw new FileNotFoundException("File not found.", path);
            _entries.Add(new PendingEntry(name, Path.GetFullPath(path)));
        }

        /// <summary>Writes the archive (entries of the opened file first, then the new ones) to <paramref name="destinationFileName"/>.</summary>
        public void Save(string destinationFileName)
        {
            CheckNotDisposed();
            if (destinationFileName == null) throw new ArgumentNullException(nameof(destinationFileName));
            if (_sourcePath != null && _entries.Count == 0)
            {
                File.Copy(_sourcePath, destinationFileName, true);
                return;
            }
            // An archive opened from a file can only be copied unchanged here; adding entries to
            // it throws, while Aspose.Zip saves the loaded entries followed by the new ones.
            if (_sourcePath != null)
                throw new NotSupportedException("Adding entries to an existing zip archive is not supported by this stand-in.");

            // Only EncryptionSettings is read and CompressionSettings is ignored, so plain entries
            // always use Optimal deflate and encrypted ones level 6, whereas Aspose.Zip compresses
            // new entries with the settings it is given.
            var encryption = _newEntrySettings.EncryptionSettings;
            var tmp = destinationFileName + ".tmp" + Guid.NewGuid().ToString("N");
            try
            {
                if (encryption == null || string.IsNullOrEmpty(encryption.Password))
                    SavePlain(tmp);
                else
                    SaveEncrypted(tmp, encryption);
                if (File.Exists(destinationFileName)) File.Delete(destinationFileName);
                File.Move(tmp, destinationFileName);
            }
            finally
            {
                if (File.Exists(tmp)) File.Delete(tmp);
            }
        }

        void SavePlain(string path)
        {
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var e in _entries)
                {
                    if (e.IsDirectory) { zip.CreateEntry(e.Name); continue; }
                    zip.CreateEntryFromFile(e.SourcePath, e.Name, CompressionLevel.Optimal);
                }
            }
        }

        void SaveEncrypted(string path, EncryptionSettings encryption)
        {
            int aesKeySize;
            switch (encryption.Method)
            {
                case EncryptionMethod.Traditional: aesKeySize = 0; break;
                case EncryptionMethod.AES128: aesKeySize = 128; break;
                case EncryptionMethod.AES256: aesKeySize = 256; break;
                // AES192 and any other method throw here, while Aspose.Zip also encrypts entries
                // with AES-192.
                default: throw new NotSupportedException("Zip encryption " + encryption.Method + " is not supported in this build (served SharpZipLib offers ZipCrypto, AES-128 and AES-256).");
            }
            using (var file = File.Create(path))
            using (var zip = new SzOutput(file) { Password = encryption.Password })
            {
                zip.SetLevel(6);
                foreach (var e in _entries)
                {
                    if (e.IsDirectory)
                    {
                        zip.PutNextEntry(new SzEntry(e.Name));
                        zip.CloseEntry();
                        continue;
                    }
                    var info = new FileInfo(e.SourcePath);
                    zip.PutNextEntry(new SzEntry(e.Name) { DateTime = info.LastWriteTime, Size = info.Length, AESKeySize = aesKeySize });
                    using (var input = info.OpenRead())
                        input.CopyTo(zip);
                    zip.CloseEntry();
                }
                zip.Finish();
            }
        }

        /// <summary>Extracts all entries of the opened archive into <paramref name="destinationDirectory"/>.</summary>
        public void ExtractToDirectory(string destinationDirectory)
        {
            CheckNotDisposed();
            if (_sourcePath == null) throw new InvalidOperationException("The archive was not opened from a file.");
            if (destinationDirectory == null) throw new ArgumentNullException(nameof(destinationDirectory));
            Directory.CreateDirectory(destinationDirectory);
            if (string.IsNullOrEmpty(_loadOptions.DecryptionPassword))
                ExtractPlain(destinationDirectory);
            else
                ExtractEncrypted(destinationDirectory, _loadOptions.DecryptionPassword);
        }

        void ExtractPlain(string directory)
        {
            using (var zip = ZipFile.OpenRead(_sourcePath))
            {
                foreach (var entry in zip.Entries)
                {
                    var target = ArchiveHelpers.TargetPath(directory, entry.FullName);
                    if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }

        void ExtractEncrypted(string directory, string password)
        {
            using (var zip = new SzFile(_sourcePath) { Password = password })
            {
                foreach (SzEntry entry in zip)
                {
                    var target = ArchiveHelpers.TargetPath(directory, entry.Name);
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (var input = zip.GetInputStream(entry))
                    using (var output = File.Create(target))
                        input.CopyTo(output);
                    File.SetLastWriteTime(target, entry.DateTime);
                }
            }
        }

        void CheckNotDisposed()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(Archive));
        }

        public void Dispose()
        {
            _disposed = true;
            _entries.Clear();
        }
    }
}
