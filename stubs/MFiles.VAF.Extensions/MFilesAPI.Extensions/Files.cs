// Stand-in for MFiles.VAF.Extensions' MFilesAPI.Extensions (not served here): DisposableBase, temporary
// download folders/files, and Stream wrappers that read a vault file in blocks and write one back.
using System;
using System.IO;

namespace MFilesAPI.Extensions
{
    /// <summary>Dispose pattern base: DisposeManagedObjects runs once, on Dispose.</summary>
    public abstract partial class DisposableBase : IDisposable
    {
        public bool IsDisposed { get; private set; }

        protected virtual void DisposeManagedObjects() { }
        protected virtual void DisposeUnmanagedObjects() { }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            if (disposing) DisposeManagedObjects();
            DisposeUnmanagedObjects();
            IsDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>A folder that vault files are downloaded into (a unique folder under the temp path by default).</summary>
    public partial class FileDownloadLocation : DisposableBase
    {
        public FileDownloadLocation() : this(Path.GetTempPath(), Guid.NewGuid().ToString("N")) { }

        public FileDownloadLocation(string rootPath, string subFolder = null)
            : this(new DirectoryInfo(string.IsNullOrEmpty(subFolder) ? rootPath : Path.Combine(rootPath, subFolder))) { }

        public FileDownloadLocation(DirectoryInfo directory)
        {
            Directory = directory ?? throw new ArgumentNullException(nameof(directory));
            if (!Directory.Exists) Directory.Create();
        }

        public DirectoryInfo Directory { get; }

        /// <summary>When true, Dispose deletes the folder and everything in it.</summary>
        public bool CleanDirectoryOnDisposal { get; set; }

        /// <summary>Downloads the file into this folder under a fresh name and returns it.</summary>
        public TemporaryFileDownload DownloadFile(ObjectFile objectFile, Vault vault, int blockSize = 81920, MFFileFormat fileFormat = MFFileFormat.MFFileFormatNative)
        {
            if (objectFile == null) throw new ArgumentNullException(nameof(objectFile));
            if (vault == null) throw new ArgumentNullException(nameof(vault));
            if (!Directory.Exists) Directory.Create();
            var ext = string.IsNullOrEmpty(objectFile.Extension) ? "" : "." + objectFile.Extension.TrimStart('.');
            var target = new FileInfo(Path.Combine(Directory.FullName, Guid.NewGuid().ToString("N") + ext));
            return objectFile.Download(vault, target, blockSize, fileFormat);
        }

        /// <summary>Deletes every file and sub-folder of the folder.</summary>
        public void CleanTemporaryFiles(bool suppressErrors = true)
        {
            try
            {
                Directory.Refresh();
                if (!Directory.Exists) return;
                foreach (var f in Directory.GetFiles()) f.Delete();
                foreach (var d in Directory.GetDirectories()) d.Delete(true);
            }
            catch (Exception) when (suppressErrors) { }
        }

        protected override void DisposeManagedObjects()
        {
            if (CleanDirectoryOnDisposal)
            {
                CleanTemporaryFiles(true);
                try { Directory.Refresh(); if (Directory.Exists) Directory.Delete(true); } catch (Exception) { }
            }
            base.DisposeManagedObjects();
        }
    }

    /// <summary>A file downloaded to disk; deleted on Dispose.</summary>
    public partial class TemporaryFileDownload : DisposableBase
    {
        public TemporaryFileDownload(FileInfo targetFile, ObjectFile objectFile)
        {
            TargetFile = targetFile;
            ObjectFile = objectFile;
        }

        public FileInfo TargetFile { get; }
        public ObjectFile ObjectFile { get; }

        protected override void DisposeManagedObjects()
        {
            try { TargetFile?.Refresh(); if (TargetFile?.Exists == true) TargetFile.Delete(); } catch (Exception) { }
            base.DisposeManagedObjects();
        }
    }

    /// <summary>Read-only stream over a vault file, fetched block by block from the vault's download session.</summary>
    public partial class FileDownloadStream : Stream
    {
        private readonly Vault _vault;
        private readonly MFFileFormat _format;
        private FileDownloadSession _session;
        private long _position;

        public FileDownloadStream(ObjectFile fileToDownload, Vault vault, MFFileFormat fileFormat = MFFileFormat.MFFileFormatNative)
        {
            FileToDownload = fileToDownload ?? throw new ArgumentNullException(nameof(fileToDownload));
            _vault = vault ?? throw new ArgumentNullException(nameof(vault));
            _format = fileFormat;
        }

        public ObjectFile FileToDownload { get; }
        public int BlockSize { get; set; } = 4 * 1024 * 1024;

        private FileDownloadSession Session
            => _session ?? (_session = _vault.ObjectFileOperations.DownloadFileInBlocks_BeginEx(FileToDownload.ID, FileToDownload.Version, _format));

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => false;
        public override long Length => Session.FileSize;
        public override long Position { get => _position; set => _position = value; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var remaining = Length - _position;
            if (remaining <= 0 || count <= 0) return 0;
            var size = (int)Math.Min(Math.Min(count, remaining), BlockSize);
            var block = _vault.ObjectFileOperations.DownloadFileInBlocks_ReadBlock(Session.DownloadID, size, _position);
            var n = Math.Min(block?.Length ?? 0, size);
            if (n > 0) Array.Copy(block, 0, buffer, offset, n);
            _position += n;
            return n;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin: _position = offset; break;
                case SeekOrigin.Current: _position += offset; break;
                default: _position = Length + offset; break;
            }
            return _position;
        }

        public override void Flush() { }
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }

    /// <summary>Write-only stream that replaces the content of an existing vault file (committed on Close/Dispose or Commit).</summary>
    public partial class FileUploadStream : Stream
    {
        private readonly Vault _vault;
        private readonly MemoryStream _buffer = new MemoryStream();
        private bool _committed;

        public FileUploadStream(FileVer fileToOverwrite, ObjID objId, Vault vault, bool automaticallyCommitOnDisposal = true)
        {
            FileToOverwrite = fileToOverwrite ?? throw new ArgumentNullException(nameof(fileToOverwrite));
            ObjId = objId;
            _vault = vault ?? throw new ArgumentNullException(nameof(vault));
            AutomaticallyCommitOnDisposal = automaticallyCommitOnDisposal;
        }

        public FileVer FileToOverwrite { get; }
        public ObjID ObjId { get; }
        public bool AutomaticallyCommitOnDisposal { get; set; }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => _buffer.Length;
        public override long Position { get => _buffer.Position; set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count) => _buffer.Write(buffer, offset, count);
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        /// <summary>Sends the written bytes to the vault as the file's new content.</summary>
        public void UploadFile()
        {
            if (_committed) return;
            var ops = _vault.ObjectFileOperations;
            var bytes = _buffer.ToArray();
            var uploadId = ops.UploadFileBlockBegin();
            if (bytes.Length > 0) ops.UploadFileBlock(uploadId, bytes.Length, 0, bytes);
            ops.UploadFileCommit(uploadId, FileToOverwrite.ID, FileToOverwrite.Version, bytes.LongLength);
            _committed = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && AutomaticallyCommitOnDisposal && !_committed) UploadFile();
            base.Dispose(disposing);
        }
    }
}

namespace MFilesAPI.Extensions
{
    public static partial class ObjectFileExtensionMethods
    {
        /// <summary>Downloads the file to the given path (overwriting it) and returns the download.</summary>
        public static TemporaryFileDownload Download(this ObjectFile objectFile, Vault vault, FileInfo target, int blockSize = 81920, MFFileFormat fileFormat = MFFileFormat.MFFileFormatNative)
        {
            if (objectFile == null) throw new ArgumentNullException(nameof(objectFile));
            if (vault == null) throw new ArgumentNullException(nameof(vault));
            if (target == null) throw new ArgumentNullException(nameof(target));
            target.Directory?.Create();
            using (var source = new FileDownloadStream(objectFile, vault, fileFormat) { BlockSize = Math.Max(1, blockSize) })
            using (var output = new FileStream(target.FullName, FileMode.Create, FileAccess.Write))
                source.CopyTo(output, Math.Max(1, blockSize));
            target.Refresh();
            return new TemporaryFileDownload(target, objectFile);
        }

        /// <summary>Downloads the file into the location's folder.</summary>
        public static TemporaryFileDownload Download(this ObjectFile objectFile, Vault vault, FileDownloadLocation location, int blockSize = 81920, MFFileFormat fileFormat = MFFileFormat.MFFileFormatNative)
            => (location ?? throw new ArgumentNullException(nameof(location))).DownloadFile(objectFile, vault, blockSize, fileFormat);
    }

    public static partial class StringExtensionMethods
    {
        private static readonly char[] Invalid = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>Replaces the characters M-Files (and the file system) do not allow in a file name with '_'.</summary>
        public static string EscapeMFilesFileName(this string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return fileName;
            var chars = fileName.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
                if (char.IsControl(chars[i]) || Array.IndexOf(Invalid, chars[i]) >= 0) chars[i] = '_';
            return new string(chars).Trim();
        }
    }
}
