/*
 * Wraps an M-Files file download location in its own uniquely named folder under the system temp
 * path, and can clean that folder when disposed.
 */
using MFilesAPI;
using MFilesAPI.Extensions;
using System;
using System.IO;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers
{
    public class UniqueTmpFileDownloadLocation : DisposableBase
    {
        private readonly FileDownloadLocation _fileDownloadLocation;

        protected FileDownloadLocation FileDownloadLocation => _fileDownloadLocation;

        public DirectoryInfo Directory => FileDownloadLocation.Directory;

        /// <summary>
        /// Passes straight through to the wrapped location; this class's disposal cleans temporary
        /// files only when this is true.
        /// </summary>
        public bool CleanDirectoryOnDisposal { get => FileDownloadLocation.CleanDirectoryOnDisposal; set => FileDownloadLocation.CleanDirectoryOnDisposal = value; }

        public UniqueTmpFileDownloadLocation()
        {
            // The calling assembly's name plus a fresh GUID gives each instance its own folder.
            var dirName = $"{System.Reflection.Assembly.GetCallingAssembly().GetName().Name}.{Guid.NewGuid()}";

            _fileDownloadLocation = new FileDownloadLocation(Path.GetTempPath(), dirName);
        }

        public virtual void CleanTemporaryFiles(bool suppressErrors = true)
        {
            FileDownloadLocation.CleanTemporaryFiles(suppressErrors);
        }

        /// <summary>
        /// Delegates to the wrapped location, with a default block size of 81920 and the native
        /// file format.
        /// </summary>
        public TemporaryFileDownload DownloadFile(
            ObjectFile objectFile,
            Vault vault,
            int blockSize = 81920,
            MFFileFormat fileFormat = MFFileFormat.MFFileFormatNative)
        {
            return FileDownloadLocation.DownloadFile(
                objectFile,
                vault,
                blockSize,
                fileFormat);
        }

        protected override void DisposeManagedObjects()
        {
            // Cleanup errors are suppressed here, so disposal does not throw because of them.
            if (CleanDirectoryOnDisposal)
                CleanTemporaryFiles(true);

            base.DisposeManagedObjects();
        }
    }
}
