/*
 * Maps an object to the file names and folders it uses at the transfer location, according to the
 * configured folder structure. In Hierarchy mode each object gets its own subfolder named by its
 * transfer item id, and files keep their plain names. In Flat mode all objects share the given
 * folder, and each file name is prefixed with the id and the separator. The public overloads
 * resolve the id through GetTransferItemId and then pass it to the string-based helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.VAF.Helpers.Core;
using MFilesAPI;

using Config=Fenleno.ExtensionKit.Modules.DataTransfer.Config;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Common
{
    public abstract class ObjectTransferSettings : FileTransportSettings
    {
        /// <summary>
        /// Chooses between Hierarchy and Flat layout; any other value makes the name, folder and
        /// listing methods throw.
        /// </summary>
        public DataTransferFolderStructure FolderStructure { get; set; }

        public ObjectTransferSettings()
            : base()
        {
            
        }

        public ObjectTransferSettings(DataTransfer.Config.TransferBase config)
            : base(config)
        {
            if (config == null) throw new DataTransferException("Folder structure not configured.");

            FolderStructure = config.FolderStructure;
        }

        public string GetObjectFileName(MFiles.VAF.Common.ObjVerEx obj, string file)
        {
            return GetObjectFileName(GetTransferItemId(obj), file);
        }

        public string GetObjectFileName(MFiles.VAF.Common.ObjVerEx obj, ObjectFile file)
        {
            return GetObjectFileName(GetTransferItemId(obj), file);
        }

        private string GetObjectFileName(string transferItemIdExpression, ObjectFile file)
        {
            // A null file becomes a null name, so the string overload reports it as an unset file.
            return GetObjectFileName(transferItemIdExpression, file == null ? null : file.GetNameForFileSystem());
        }

        private string GetObjectFileName(string transferItemIdExpression, string file)
        {
            if (transferItemIdExpression == null) throw new DataTransferException("Object not set.");
            if (file == null) throw new DataTransferException("Object file not set.");

            // With id 1234, separator "_" and file report.pdf, Hierarchy returns report.pdf
            // because the folder already carries the id, while Flat returns 1234_report.pdf.
            switch (FolderStructure)
            {
                case DataTransferFolderStructure.Hierarchy:
                    return file;
                case DataTransferFolderStructure.Flat:
                    return transferItemIdExpression + PrefixFileNameSeparator + file;
                default:
                    throw new DataTransferException($"Unsupported folder structure {FolderStructure}.");
            }
        }

        public string GetObjectFolder(FileSystemConnection connection, MFiles.VAF.Common.ObjVerEx obj, string folder)
        {
            return GetObjectFolder(connection, GetTransferItemId(obj), folder);
        }

        public string GetObjectFolder(FileSystemConnection connection, string transferItemIdExpression, string folder)
        {
            if (transferItemIdExpression == null) throw new DataTransferException("Object not set.");
            if (string.IsNullOrWhiteSpace(folder)) throw new DataTransferException("Folder not set.");

            switch (FolderStructure)
            {
                case DataTransferFolderStructure.Hierarchy:
                    // Hierarchy needs the connection to join the paths, so without one it returns
                    // null rather than throwing; Flat does not use the connection.
                    if (connection == null) return null;
                    // For example, folder Export and id 1234 give the connection's join of Export
                    // and 1234, which is the object's own subfolder.
                    return connection.CombinePaths(folder, transferItemIdExpression);
                case DataTransferFolderStructure.Flat:
                    return folder;
                default:
                    throw new DataTransferException($"Unsupported folder structure {FolderStructure}.");
            }
        }

        public IEnumerable<string> GetObjectFilesAndFolders(FileSystemConnection connection, string transferItemIdExpression, string folder)
        {
            if (connection == null) throw new DataTransferException("Connection not configured.");
            if (transferItemIdExpression == null) throw new DataTransferException("Object not set.");
            if (string.IsNullOrWhiteSpace(folder)) throw new DataTransferException("Folder not set.");

            switch (FolderStructure)
            {
                case DataTransferFolderStructure.Hierarchy:
                    // In Hierarchy mode the single entry returned is the object's whole subfolder,
                    // not its individual files.
                    return new string[] { GetObjectFolder(connection, transferItemIdExpression, folder) };
                case DataTransferFolderStructure.Flat:
                     // In Flat mode the shared folder is listed and filtered by the id prefix; a
                     // null listing is passed through as null.
                     var files = connection.GetDirectoryFiles(folder);
                     if (files == null) return null;
                     var filePrefix = transferItemIdExpression + PrefixFileNameSeparator;
                     // The filter is deferred, so entries are checked only as the caller
                     // enumerates the result; null entries and entries without a file name are
                     // skipped.
                     return files.Where(f =>
                     {
                         if (f == null) return false;
                         var fileName = connection.GetFileName(f);
                         if (fileName == null) return false;
                         return fileName.StartsWith(filePrefix);
                     });
                default:
                    throw new DataTransferException($"Unsupported folder structure: {FolderStructure}");
            }
        }
    }
}
