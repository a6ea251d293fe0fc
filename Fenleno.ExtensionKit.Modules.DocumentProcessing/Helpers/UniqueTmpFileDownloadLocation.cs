/*
 * Creates a download folder unique to each instance under the system temp path and passes
 * directory access, downloads and cleanup to a wrapped FileDownloadLocation. On disposal, it
 * empties that folder only when CleanDirectoryOnDisposal is set.
 */
using System;
using System.IO;
using System.Reflection;
using MFilesAPI;
using MFilesAPI.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers
{
    public class UniqueTmpFileDownloadLocation : DisposableBase
    {
        private readonly FileDownloadLocation _innerWrapper;

        protected FileDownloadLocation FileDownloadLocation => _innerWrapper;

        public DirectoryInfo Directory => FileDownloadLocation.Directory;

        public bool CleanDirectoryOnDisposal
        {
            get { return FileDownloadLocation.CleanDirectoryOnDisposal; }
            set { FileDownloadLocation.CleanDirectoryOnDisposal = value; }
        }

        #region Constructors

        public UniqueTmpFileDownloadLocation()
        {
            // The name joins the calling assembly's name and a fresh GUID, so two instances never
            // share a folder.
            var uniqueDirectoryName = string.Format("{0}.{1}", Assembly.GetCallingAssembly().GetName().Name, Guid.NewGuid());
            _innerWrapper = new FileDownloadLocation(Path.GetTempPath(), uniqueDirectoryName);
        }

        #endregion

        #region Methods

        /// <summary>
        /// This is virtual and disposal calls it, so an override also changes what happens on
        /// Dispose.
        /// </summary>
        public virtual void CleanTemporaryFiles(bool suppressErrors = true)
        {
            FileDownloadLocation.CleanTemporaryFiles(suppressErrors);
        }

        public TemporaryFileDownload DownloadFile(ObjectFile objectFile, Vault vault, int blockSize = 81920, MFFileFormat fileFormat = MFFileFormat.MFFileFormatNative)
        {
            return FileDownloadLocation.DownloadFile(objectFile, vault, blockSize, fileFormat);
        }

        protected override void DisposeManagedObjects()
        {
            // This cleanup uses the default suppressErrors value of true.
            if (CleanDirectoryOnDisposal)
                CleanTemporaryFiles();

            base.DisposeManagedObjects();
        }

        #endregion
    }
}
