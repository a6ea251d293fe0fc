/*
 * Wraps a FileDownloadLocation rooted in a new GUID-named folder under the system temp path.
 * Downloads and the CleanDirectoryOnDisposal flag pass straight through to it, and disposal runs
 * its cleanup only while that flag is set.
 */
using MFilesAPI;
using MFilesAPI.Extensions;
using System;
using System.IO;

namespace Fenleno.ExtensionKit.Common
{
    public class UniqueTmpFileDownloadLocation : MFilesAPI.Extensions.DisposableBase
    {
        private readonly FileDownloadLocation FileDownloadLocation;        

        public DirectoryInfo Directory => FileDownloadLocation.Directory;

        public bool CleanDirectoryOnDisposal
        {
            get => FileDownloadLocation.CleanDirectoryOnDisposal;
            set => FileDownloadLocation.CleanDirectoryOnDisposal = value;
        }

        public UniqueTmpFileDownloadLocation()
        {
            // A fresh GUID per instance gives each instance its own subfolder name under the
            // shared temp path.
            FileDownloadLocation = new FileDownloadLocation(Path.GetTempPath(), Guid.NewGuid().ToString());
        }

        private void CleanTemporaryFiles(bool suppressErrors = true)
        {
            FileDownloadLocation.CleanTemporaryFiles(suppressErrors);
        }

        public TemporaryFileDownload DownloadFile(ObjectFile objectFile, Vault vault, int blockSize = 81920, MFFileFormat fileFormat = MFFileFormat.MFFileFormatNativeFormat)
        {
            return FileDownloadLocation.DownloadFile(objectFile, vault, blockSize, fileFormat);
        }

        protected override void DisposeManagedObjects()
        {
            // Cleanup runs before base disposal, with suppressErrors left at its default of true;
            // when the flag is false, cleanup is not called.
            if (CleanDirectoryOnDisposal)
                this.CleanTemporaryFiles();

            base.DisposeManagedObjects();
        }
    }
}
