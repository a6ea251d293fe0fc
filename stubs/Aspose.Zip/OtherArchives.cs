// Stand-in for Aspose.Zip (Aspose's archive library): TarArchive (Aspose.Zip.Tar), RarArchive
// (Aspose.Zip.Rar) and SevenZipArchive (Aspose.Zip.SevenZip), handed on to the served SharpCompress
// package. Tar is written and read; rar and 7z are only read (extracted, with a password where given):
// creating a 7z archive throws NotSupportedException, no served package writes 7z.
using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Zip.Saving;
using SharpCompress.Common;
using SharpCompress.Writers;

namespace Aspose.Zip.Tar
{
    /// <summary>A tar archive: either new (entries added, then saved) or opened from a file (extracted).</summary>
    public partial class TarArchive : IDisposable
    {
        readonly string _sourcePath;
        readonly List<PendingEntry> _entries = new List<PendingEntry>();

        public TarArchive() { }

        public TarArchive(string path)
        {
            if (!File.Exists(path ?? throw new ArgumentNullException(nameof(path))))
                throw new FileNotFoundException("Archive not found.", path);
            _sourcePath = Path.GetFullPath(path);
        }

        public TarArchive CreateEntries(string sourceDirectory, bool includeRootDirectory = true)
            => CreateEntries(new DirectoryInfo(sourceDirectory ?? throw new ArgumentNullException(nameof(sourceDirectory))), includeRootDirectory);

        public TarArchive CreateEntries(DirectoryInfo directory, bool includeRootDirectory = true)
        {
            _entries.AddRange(ArchiveHelpers.Collect(directory, includeRootDirectory));
            return this;
        }

        public void Save(string destinationFileName)
        {
            if (destinationFileName == null) throw new ArgumentNullException(nameof(destinationFileName));
            if (_sourcePath != null && _entries.Count == 0) { File.Copy(_sourcePath, destinationFileName, true); return; }
            if (_sourcePath != null) throw new NotSupportedException("Adding entries to an existing tar archive is not supported by this stand-in.");
            using (var file = File.Create(destinationFileName))
            using (var writer = WriterFactory.Open(file, ArchiveType.Tar, new WriterOptions(CompressionType.None)))
            {
                foreach (var e in _entries)
                {
                    if (e.IsDirectory) { writer.WriteDirectory(e.Name.TrimEnd('/'), null); continue; }
                    using (var input = File.OpenRead(e.SourcePath))
                        writer.Write(e.Name, input, File.GetLastWriteTime(e.SourcePath));
                }
            }
        }

        public void ExtractToDirectory(string destinationDirectory)
        {
            if (_sourcePath == null) throw new InvalidOperationException("The archive was not opened from a file.");
            ArchiveHelpers.ExtractWithSharpCompress(_sourcePath, destinationDirectory, null, ArchiveType.Tar);
        }

        public void Dispose() => _entries.Clear();
    }
}

namespace Aspose.Zip.Rar
{
    /// <summary>Options for opening a rar archive.</summary>
    public partial class RarArchiveLoadOptions
    {
        public string DecryptionPassword { get; set; }
    }

    /// <summary>A rar archive opened from a file, for extraction.</summary>
    public partial class RarArchive : IDisposable
    {
        readonly string _sourcePath;
        readonly RarArchiveLoadOptions _options;

        public RarArchive(string path, RarArchiveLoadOptions loadOptions = null)
        {
            if (!File.Exists(path ?? throw new ArgumentNullException(nameof(path))))
                throw new FileNotFoundException("Archive not found.", path);
            _sourcePath = Path.GetFullPath(path);
            _options = loadOptions ?? new RarArchiveLoadOptions();
        }

        public void ExtractToDirectory(string destinationDirectory)
            => ArchiveHelpers.ExtractWithSharpCompress(_sourcePath, destinationDirectory, _options.DecryptionPassword, ArchiveType.Rar);

        public void Dispose() { }
    }
}

namespace Aspose.Zip.SevenZip
{
    /// <summary>A 7z archive: opened from a file it is extracted; a new one cannot be saved in this build.</summary>
    public partial class SevenZipArchive : IDisposable
    {
        readonly string _sourcePath;
        readonly SevenZipEntrySettings _newEntrySettings;
        readonly List<PendingEntry> _entries = new List<PendingEntry>();

        public SevenZipArchive(SevenZipEntrySettings newEntrySettings = null)
        {
            _newEntrySettings = newEntrySettings ?? new SevenZipEntrySettings();
        }

        public SevenZipArchive(string path, string password = null)
        {
            if (!File.Exists(path ?? throw new ArgumentNullException(nameof(path))))
                throw new FileNotFoundException("Archive not found.", path);
            _sourcePath = Path.GetFullPath(path);
            Password = password;
        }

        string Password { get; }

        public SevenZipArchive CreateEntries(string sourceDirectory, bool includeRootDirectory = true)
            => CreateEntries(new DirectoryInfo(sourceDirectory ?? throw new ArgumentNullException(nameof(sourceDirectory))), includeRootDirectory);

        public SevenZipArchive CreateEntries(DirectoryInfo directory, bool includeRootDirectory = true)
        {
            _entries.AddRange(ArchiveHelpers.Collect(directory, includeRootDirectory));
            return this;
        }

        /// <summary>
        /// Aspose.Zip writes 7z archives, but this stub always throws, so the entries gathered by
        /// CreateEntries and the entry settings, including any 7z encryption, are never written.
        /// </summary>
        public void Save(string destinationFileName)
            => throw new NotSupportedException("Creating 7z archives is not supported in this build: no served package writes the 7z format (SharpCompress only reads it).");

        public void ExtractToDirectory(string destinationDirectory, string password = null)
            => ArchiveHelpers.ExtractWithSharpCompress(_sourcePath ?? throw new InvalidOperationException("The archive was not opened from a file."),
                destinationDirectory, password ?? Password, ArchiveType.SevenZip);

        public void Dispose() => _entries.Clear();
    }
}
