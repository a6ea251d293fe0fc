using System;
using System.IO;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Reporting;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.NetworkFileTransfer;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Common.FileTransfer.OperationReport
{
    /// <summary>
    /// Static service for saving operation reports to disk or network shares.
    /// </summary>
    public static class OperationReport
    {
        /// <summary>
        /// Saves operation report data to disk or network share according to provided disk report settings.
        /// </summary>
        /// <param name="data">Report data stream to save.</param>
        /// <param name="settings">Disk report settings containing folder path, filename template, and authentication settings.</param>
        /// <param name="source">Optional object version used for placeholder text expansion.</param>
        /// <exception cref="ArgumentException">Thrown when settings.Folder is empty.</exception>
        public static void SaveOperationReport(Stream data, DiskReportSettings? settings, ObjVerEx? source = null)
        {
            // A null stream saves nothing and throws nothing, so no empty report file is created.
            if (data is null)
            {
                return;
            }

            // When settings are null, the defaults are used; the folder check below then decides
            // whether saving goes ahead.
            settings ??= new DiskReportSettings();

            // The raw folder template must not be blank. After placeholder expansion the result
            // may still be blank, and that case is handled further down.
            if (string.IsNullOrWhiteSpace(settings.Folder.ToRawText()))
            {
                throw new ArgumentException("Folder not set.");
            }

            var filename = settings.Filename.ToRawText();

            if (source is not null)
            {
                // Placeholders are expanded only when a source object is given; otherwise the raw
                // template text is used.
                filename = settings.Filename.ExpandTextSafe(source);
            }

            // ".csv" is always added, so a template that already ends in ".csv" gives
            // "name.csv.csv". A blank name becomes a random GUID name, so reports never overwrite
            // one another.
            filename = string.IsNullOrWhiteSpace(filename)
                ? $"{Guid.NewGuid()}.csv"
                : $"{filename}.csv";

            var folder = settings.Folder.ToRawText();

            if (source is not null)
            {
                folder = settings.Folder.ExpandTextSafe(source);
            }

            // When expansion produces a blank folder, the process working directory is used as the
            // fallback.
            folder = string.IsNullOrWhiteSpace(folder)
                ? @".\"
                : folder;

            Save(
                data,
                filename,
                folder,
                settings.UseAuthentication,
                settings.Authentication);
        }

        /// <summary>
        /// Saves data to a disk file with the given filename in the specified directory.
        /// </summary>
        /// <param name="data">Data stream to save.</param>
        /// <param name="filename">Filename to save as.</param>
        /// <param name="directory">Directory where file should be saved.</param>
        /// <param name="useAuthentication">Whether to use network share access instead of local disk.</param>
        /// <param name="authentication">File share authentication credentials.</param>
        private static void Save(Stream data, string filename, string directory, bool useAuthentication, FileShareAuthentication? authentication)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new ArgumentNullException(nameof(directory), "Folder not set.");
            }

            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new ArgumentNullException(nameof(filename), "File not set.");
            }

            // authentication is dereferenced without a null check, so UseAuthentication with no
            // Authentication set throws NullReferenceException.
            if (useAuthentication)
            {
                // Network access stays open only for this block, so the file must be written
                // inside it.
                using (NetworkShareAccesser.Access(directory, authentication!.Domain, authentication.Username, authentication.Password))
                {
                    var path = Path.Combine(directory, filename);
                    // FileMode.Create replaces any existing file with the same name.
                    Save(data, path, FileMode.Create);
                }
            }
            else
            {
                var path = Path.Combine(directory, filename);
                Save(data, path, FileMode.Create);
            }
            
        }

        /// <summary>
        /// Saves data to a file at the specified path with the given file mode.
        /// </summary>
        /// <param name="data">Data stream to save.</param>
        /// <param name="path">Path where data should be saved.</param>
        /// <param name="fileMode">File mode for writing (Create, Append, etc.).</param>
        /// <exception cref="FileTransferException">Thrown when path is not set.</exception>
        private static void Save(Stream data, string path, FileMode fileMode)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new FileTransferException("Path not set.");
            }

            // The file is created or truncated before data is checked for null, so a null stream
            // would leave an empty file.
            using var outputFileStream = new FileStream(path, fileMode);

            if (data is null)
            {
                return;
            }

            // Copying starts at the stream's current position, so data written earlier by the
            // caller must be rewound first.
            data.CopyTo(outputFileStream);
        }
    }
}
