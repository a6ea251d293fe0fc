/*
 * Reads Excel cell ranges from files attached to an M-Files object version instead of from disk.
 * OpenFileForReading overrides how the stream is obtained: it takes the first file on
 * SourceObject's version whose name matches the wildcard and opens it through the vault. After the
 * base read, ReadCellsRange tags the resulting DataTable with the object's ID and title as
 * extended properties. SupportedExtendedProperties advertises these two keys alongside the base
 * ones. SourceObject is the state every member depends on, so it must be set before reading.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using NLog;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Fenleno.ExcelIntegration.Core;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Helpers;
using ObjectFile = MFilesAPI.ObjectFile;

namespace Fenleno.ExcelIntegration.MFiles
{
    public class ExcelMFilesReader : ExcelReader
    {
        public ObjVerEx SourceObject { get; set; }
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        public ExcelMFilesReader(ObjVerEx sourceObject)
        {
            SourceObject = sourceObject;
        }

        public override IEnumerable<string> SupportedExtendedProperties
        {
            get
            {
                // ToList always builds a new list, so adding the two object keys never alters the
                // base collection; a null base result starts an empty list.
                var extendedProperties = base.SupportedExtendedProperties?.ToList() ?? new List<string>();
                extendedProperties.Add("objId");
                extendedProperties.Add("objName");
                return extendedProperties;
            }
        }
        
        /// <inheritdoc/>
        public override DataTable ReadCellsRange(string filenameOrWildcard,
            string worksheet = null,
            int? firstRow = null,
            string firstColumn = null,
            int? lastRow = null,
            string lastColumn = null,
            bool columnNamesInFirstRow = true,
            bool skipErrorValueInColumns = true,
            bool mixedValueTypesInColumns = false,
            bool isVertical = true,
            string rangeName = null,
            bool exportAsString = false)
        {
            var dataTable = base.ReadCellsRange(filenameOrWildcard, worksheet, firstRow, firstColumn, lastRow,
                lastColumn, columnNamesInFirstRow, skipErrorValueInColumns, mixedValueTypesInColumns, isVertical, rangeName,
                exportAsString);
            // Both tags are skipped when the base returns no table; when SourceObject is null, the
            // values passed are null.
            dataTable?.SetDataTableExtendedProperty("objId", SourceObject?.TryGetObjIDString());
            dataTable?.SetDataTableExtendedProperty("objName", SourceObject?.Title);
            return dataTable;
        }

        /// <inheritdoc/>
        protected override Stream OpenFileForReading(string filenameOrWildcard, out string fileName, out string fileId)
        {
            // fileName and fileId are assigned before the null check because out parameters must
            // be set on every path; both are null when no file matches.
            var objectFile = GetObjectFile(filenameOrWildcard);
            fileName = objectFile?.GetNameForFileSystem();
            fileId = objectFile?.ID.ToString();
            if (objectFile == null)
            {
                Logger.Debug(
                    "No file matching wildcard {FileNameWildcard} was found on object {Obj}, version {ObjVer}.",
                    filenameOrWildcard, SourceObject.TryGetObjIDString(), SourceObject.TryGetObjVerString());
                // A null stream means no matching file was found on this version.
                return null;
            }
                
            Logger.Trace(
                "Excel file {File}, found on object {Obj}, version {ObjVer}, will be opened for reading.",
                objectFile.GetNameForFileSystem(), SourceObject.TryGetObjIDString(), SourceObject.TryGetObjVerString());
            // Opens the matched file through the vault's file operations; yields null when the
            // object has no vault.
            return SourceObject.Vault?.ObjectFileOperations.OpenFileForReading(objectFile, SourceObject.Vault);
        }

        /// <summary>
        /// Lists the files of the exact version in SourceObject.ObjVer and returns the first whose
        /// name matches the single wildcard; null when nothing matches or when SourceObject, its
        /// vault or the file list is null.
        /// </summary>
        private ObjectFile GetObjectFile(string filenameOrWildcard) => SourceObject?.Vault?.ObjectFileOperations.GetFiles(SourceObject.ObjVer)?.Cast<ObjectFile>().FirstOrDefault(f => ObjectHelpers.FilenameMatchesWildcard(SourceObject, f, new[] { filenameOrWildcard }));
    }
}
