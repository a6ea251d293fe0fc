/*
 * Exports M-Files objects by converting each one to a DTObject and writing its files, a generated
 * metadata file, or both through the inherited file system connection. It can then delete or
 * destroy each object. The single-object Export drives the sequence: it builds the DTObject, with
 * the files flag set only when files are exported, saves the files into an object-specific folder,
 * then renders metadata through the subclass's GenerateMetadata and saves it. Files are written
 * before metadata, so the exported paths recorded on the DTObject are already set when metadata is
 * generated. Each Try step logs and swallows its own exceptions and returns false, so one failing
 * object never aborts a batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using NLog;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.VAF.Helpers.Extensions;
using ExportConfig = Fenleno.ExtensionKit.Modules.DataTransfer.Config.Export;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Export
{
    public abstract class ObjectExporter : ObjectTransferBase<ExportSettings>
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Both flags are fixed at construction; if both are false, Export does no work and reports
        /// success.
        /// </summary>
        private readonly bool _exportFiles;
        private readonly bool _exportMetadata;

        protected ObjectExporter(bool exportFiles, bool exportMetadata, string folder, ExportSettings fileTransportSettings = default)
            : base(folder, fileTransportSettings)
        {
            _exportFiles = exportFiles;
            _exportMetadata = exportMetadata;
        }

        public bool ExportObjectFiles
        {
            get => _exportFiles;
        }

        public bool ExportObjectMetadata
        {
            get => _exportMetadata;
        }

        /// <summary>
        /// Returns false for null or empty input, otherwise true when at least one object exported.
        /// Export(obj, ...) comes first in the || so every object is still attempted after a
        /// success; for results false, true, false the batch returns true.
        /// </summary>
        public bool Export(IEnumerable<ObjVerEx> objects, ExportConfig config, ObjVerEx source = default)
        {
            if (objects == null)
                return false;

            // Materialized once so the emptiness check and the loop do not enumerate a lazy
            // sequence twice.
            var objectsAsList = objects.ToList();
            if (!objectsAsList.Any())
                return false;

            var result = false;
            foreach (var obj in objectsAsList)
                result = Export(obj, config, source) || result;

            return result;
        }

        /// <summary>
        /// Returns false if DTObject creation or either enabled step fails, and in that case skips
        /// the delete or destroy.
        /// </summary>
        public bool Export(ObjVerEx obj, ExportConfig config, ObjVerEx source = default)
        {
            if (ExportObjectFiles || ExportObjectMetadata)
            {
                var dto = TryCreateDTObject(obj, ExportObjectFiles);
                if (dto == null)
                    return false;

                var result = true;

                if (ExportObjectFiles)
                {
                    var folder = GetDynamicFolder(config, obj, source);
                    // The file folder comes from GetDynamicFolder, separately from the metadata
                    // folder that GetFolder computes.
                    result = TryExportFiles(obj, dto, folder, Settings, Connection);
                }

                // Metadata is attempted even after a file failure, and the && keeps that failure:
                // if files fail and metadata succeeds, result stays false.
                if (ExportObjectMetadata)
                    result = TryExportMetadata(obj, dto, config, source) && result;

                if (!result)
                    return false;

                Logger.Trace("Exported object {Obj}, version {ObjVer}.", obj?.TryGetObjIDString(), obj?.TryGetObjVerString());

                // Delete and destroy run only after a fully successful export. Their errors are
                // logged without changing the true result, and when both flags are set both are
                // attempted, delete first.
                if (Settings?.DeleteAfterExport ?? false)
                {
                    try
                    {
                        obj?.Delete();
                    }
                    catch (Exception exc)
                    {
                        Logger.Warn(exc, "Error deleting object {Obj}, version {ObjVer} after successful export.", obj?.TryGetObjIDString(), obj?.TryGetObjVerString());
                    }
                }

                if (Settings?.DestroyAfterExport ?? false)
                {
                    try
                    {
                        obj?.Destroy();
                    }
                    catch (Exception exc)
                    {
                        Logger.Warn(exc, "Error destroying object {Obj}, version {ObjVer} after successful export.", obj?.TryGetObjIDString(), obj?.TryGetObjVerString());
                    }
                }

                return true;
            }

            return true;
        }

        protected abstract string GenerateMetadata(DTObject dto);

        /// <summary>
        /// Returns null on any conversion error so Export can report failure without throwing.
        /// </summary>
        private DTObject TryCreateDTObject(ObjVerEx obj, bool downloadFiles)
        {
            try
            {
                var result = new DTObject(obj, downloadFiles);
                Logger.Trace("Created Data Transfer Object from M-Files object {Obj}, version {ObjVer}.", obj?.TryGetObjIDString(), obj?.TryGetObjVerString());
                return result;
            }
            catch (Exception exc)
            {
                Logger.Warn(exc, "Error converting M-Files object {Obj}, version {ObjVer} to Data Transfer Object.", obj?.TryGetObjIDString(), obj?.TryGetObjVerString());
                return default;
            }
        }

        /// <summary>
        /// Any exception from ExportFiles, including the ExportException for missing settings or
        /// connection, becomes a logged false.
        /// </summary>
        private bool TryExportFiles(ObjVerEx obj, DTObject dto, string downloadFolder, ExportSettings fileTransportSettings, FileSystemConnection fileSystemConnection)
        {
            try
            {
                ExportFiles(obj, dto, downloadFolder, fileTransportSettings, fileSystemConnection);

                Logger.Trace("Exported files for object {Obj}, version {ObjVer}.", obj?.TryGetObjIDString(), obj?.TryGetObjVerString());

                return true;
            }
            catch (Exception exc)
            {
                Logger.Warn(exc, "Error exporting files from object {Obj}, version {ObjVer}.", obj?.TryGetObjIDString(), obj?.TryGetObjVerString());
                return false;
            }
        }

        private void ExportFiles(ObjVerEx obj, DTObject dto, string folder, ExportSettings fileTransportSettings, FileSystemConnection connection)
        {
            if (fileTransportSettings == null)
                throw new ExportException("Export not configured");

            if (connection == null)
                throw new ExportException("File system connection not initialized");

            string exportedFileName;
            string exportedFilePath;

            // A null DTObject or null file list gives an empty loop, so nothing is written and the
            // method returns normally.
            var files = dto != default ? dto.Files : default;
            if (files == null)
                files = new List<DTObjectFile>();

            foreach (DTObjectFile file in files)
            {
                // Files with a blank name are skipped without error.
                if (string.IsNullOrWhiteSpace(file?.Filename))
                    continue;

                var contents = file.Contents;

                // The object folder is recomputed for each file. A null result falls back to the
                // passed-in folder, and a blank result skips that file silently.
                var objectSpecificFolder = fileTransportSettings.GetObjectFolder(connection, obj, folder);
                if (objectSpecificFolder == null)
                    objectSpecificFolder = folder;

                if (string.IsNullOrWhiteSpace(objectSpecificFolder))
                    continue;

                connection.CreateDirectory(objectSpecificFolder);

                exportedFileName = fileTransportSettings.GetObjectFileName(obj, file.Filename);

                exportedFilePath = connection.GetFullPath(connection.CombinePaths(objectSpecificFolder, exportedFileName));

                // The Overwrite setting is passed through to the connection, which decides what
                // happens to an existing file.
                connection.CreateFile(exportedFilePath, contents, fileTransportSettings.Overwrite);

                // Records where the file landed on the shared DTObject, which GenerateMetadata
                // later receives.
                file.ExportedFilePath = exportedFilePath;
            }
        }

        private bool TryExportMetadata(ObjVerEx obj, DTObject dto, ExportConfig config, ObjVerEx source = default)
        {
            try
            {
                ExportMetadata(obj, dto, config, source);

                Logger.Trace("Exported metadata for object {Obj}, version {ObjVer}.", obj?.TryGetObjIDString(), obj?.TryGetObjVerString());

                return true;
            }
            catch (Exception exc)
            {
                Logger.Warn(exc, "Error exporting metadata for object {Obj}, version {ObjVer}.", obj?.TryGetObjIDString(), obj?.TryGetObjVerString());
                return false;
            }
        }

        /// <summary>
        /// Returns the generated contents whether or not a file was written; TryExportMetadata
        /// discards the return value.
        /// </summary>
        private string ExportMetadata(ObjVerEx obj, DTObject dto, ExportConfig config, ObjVerEx source = default)
        {
            var contents = GenerateMetadata(dto);

            var folder = GetFolder(obj, config, source);

            if (string.IsNullOrWhiteSpace(folder))
                throw new ExportException("Metadata folder not set.");

            var metadataFileName = GetMetadataFileName(obj);
            if (string.IsNullOrWhiteSpace(metadataFileName))
                throw new ExportException("Metadata filename not set.");

            if (Connection == null)
                throw new ExportException("File system connection not initialized");

            // Without Overwrite, an existing metadata file is left untouched and the export counts
            // as successful.
            if (!(Settings?.Overwrite ?? false) && Connection.FileExists(Connection.CombinePaths(folder, metadataFileName)))
                return contents;

            Connection.CreateDirectory(folder);
            // Save reports every failure as null, and this turns it into an exception so
            // TryExportMetadata returns false.
            if (Save(Connection, contents, folder, metadataFileName) == null)
                throw new ExportException("Metadata file not saved.");
            return contents;
        }

        /// <summary>
        /// Converts the string to bytes through a stream and delegates to the byte-array overload;
        /// the stream is disposed once the bytes are read.
        /// </summary>
        private string Save(FileSystemConnection fileSystemConnection, string contents, string folder, string fileName)
        {
            using (var stream = StreamHelpers.ToStream(contents))
                return Save(fileSystemConnection, StreamHelpers.ToByteArray(stream), folder, fileName);
        }

        /// <summary>
        /// Never throws: every error is logged and yields null, which the metadata path treats as
        /// a failed save.
        /// </summary>
        private string Save(FileSystemConnection fileSystemConnection, byte[] contents, string folder, string fileName)
        {
            try
            {
                if (contents == default)
                    throw new ExportException("Empty file.");

                if (fileSystemConnection == null)
                    throw new ExportException("File system connection not initialized");

                if (string.IsNullOrWhiteSpace(folder))
                    throw new ExportException("Folder not set.");

                if (string.IsNullOrWhiteSpace(fileName))
                    throw new ExportException("Filename not set.");

                var filePath = fileSystemConnection.GetFullPath(fileSystemConnection.CombinePaths(folder, fileName));

                // When Overwrite is off and the file already exists, it keeps the file and returns
                // the existing path as a success.
                if (!(Settings?.Overwrite ?? false) && fileSystemConnection.FileExists(filePath))
                    return filePath;

                fileSystemConnection.CreateDirectory(folder);

                // The final argument is true because the non-overwrite case has already returned
                // above, so reaching this line means replacing is permitted.
                fileSystemConnection.SaveFile(folder, fileName, contents, true);

                Logger.Trace("Saved file {FilePath}.", filePath);

                return filePath;
            }
            catch (Exception exc)
            {
                Logger.Warn(exc, "Error saving file {File} to folder {Folder}.", fileName, folder);
                return default;
            }
        }
    }
}
