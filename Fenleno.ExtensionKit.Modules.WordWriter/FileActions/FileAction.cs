/*
 * Word file actions that download an object's file to a temporary location, rewrite its content
 * and return an ObjectFileForUpdate carrying the new stream, or leave updatedFile null to keep the
 * file as it is. The abstract base buffers the download into memory and hands it to a stream-based
 * overload that subclasses may override. The values and table actions instead override the outer
 * method and chain their own Word writers. In both of those, each configured entry receives the
 * stream produced by the entry before it, so entries apply in list order to the content built so
 * far.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Integrations;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.WordWriter.Config;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertMFilesValues;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertTable;
using File = System.IO.File;
using MFFileFormat = MFilesAPI.MFFileFormat;
using Fenleno.WordIntegration.Word;
using Fenleno.WordIntegration.MFiles;
using Fenleno.ExtensionKit.Common.Config.DataExport;
using Fenleno.WordIntegration.Word.Configuration;
using Fenleno.WordIntegration.MFiles.Configuration;
using MFiles.VAF.Placeholders;
using Fenleno.VAF.Helpers.Extensions;


namespace Fenleno.ExtensionKit.Modules.WordWriter.FileActions
{
    /// <summary>
    /// Abstract file action base which provide <see cref="FileAction.Config"/>
    /// </summary>
    public abstract class FileAction : Common.FileAction
    {
        /// <summary>
        /// Module configuration used by file action for configuring <see cref="Fenleno.WordIntegration"/> components
        /// </summary>
        public Configuration Config { get; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="sourceFilenameWildcards">Source file name wildcards</param>
        /// <param name="config">See <see cref="Config"/></param>
        protected FileAction(IEnumerable<string> sourceFilenameWildcards, Configuration config) :
            base(sourceFilenameWildcards, null)
        {
            // Config is required: a null configuration throws here, so subclasses can read Config
            // without checking it. The base constructor receives null as its second argument.
            Config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Error handling handed to the stream-based actions; the module sets it from the rule (Stop, the rule's
        /// default, until then).
        /// </summary>
        public Fenleno.ExtensionKit.Common.Config.Common.Rules.ErrorHandlingBehaviour ErrorHandlingBehaviour { get; set; }

        /// <summary>
        /// Joins the stream-based actions (ReplaceHeaderFooter, UpdateStyles, CopyContentFromBookmark,
        /// ApplyFullTemplate) to the common file action: the file is read into memory, modified, and a returned
        /// stream replaces the file content.
        /// </summary>
        protected override void ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, CopyModeExt copyMode,
            out ObjectFileForUpdate updatedFile, ObjVer sourceObj = null, ObjectFile sourceFile = null)
        {
            // Set first so that every early return means the file stays unchanged.
            updatedFile = null;
            if (objFile == null)
                return;
            // The whole file is copied into memory inside the using block, so the content is still
            // available after the temporary directory is cleaned on disposal.
            var content = new MemoryStream();
            using (var temporaryFileDownloadLocation = new UniqueTmpFileDownloadLocation())
            {
                temporaryFileDownloadLocation.CleanDirectoryOnDisposal = true;
                using (var fileStream = temporaryFileDownloadLocation.DownloadFile(objFile, vault).TargetFile.OpenRead())
                    fileStream.CopyTo(content);
            }
            // CopyTo leaves the position at the end, so rewind it; otherwise the overload would
            // start reading at the end of the content.
            content.Position = 0;
            // When no source object is given, the target object itself is passed as the source;
            // the source file may stay null.
            var result = ExecuteModifications(vault, obj, objFile, content, copyMode, ErrorHandlingBehaviour, sourceObj ?? obj, sourceFile);
            // A null result from the overload, including the default implementation's, leaves
            // updatedFile null and the file unchanged.
            if (result != null)
                updatedFile = new ObjectFileForUpdate(objFile, result);
        }

        /// <summary>
        /// Stream-based modification: returns the modified content, or null to leave the file unchanged.
        /// </summary>
        protected virtual Stream ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, Stream objFileStream, CopyModeExt copyMode,
            Fenleno.ExtensionKit.Common.Config.Common.Rules.ErrorHandlingBehaviour errorHandlingBehaviour, ObjVer sourceObj = null, ObjectFile sourceFile = null)
            => null;
    }

    /// <summary>
    /// File action used to insert M-Files values in word documents based on <see cref="InsertMFilesValuesConfig"/> configurations
    /// </summary>
    public class InsertMFilesValuesAction : FileAction
    {
        private readonly IEnumerable<InsertMFilesValuesConfig> _insertMFilesValuesConfigs;

        /// <see cref="InsertMFilesValuesConfig"/> value
        private IEnumerable<InsertMFilesValuesConfig> InsertMFilesValuesConfigs => _insertMFilesValuesConfigs;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="insertMFilesValuesConfigs">Generated item for <see cref="InsertMFilesValuesConfigs"/></param>
        /// <param name="sourceFilenameWildcards">Source file name wildcards</param>
        /// <param name="config">See <see cref="FileAction.Config"/></param>
        public InsertMFilesValuesAction(IEnumerable<InsertMFilesValuesConfig> insertMFilesValuesConfigs, IEnumerable<string> sourceFilenameWildcards, Configuration config) :
            base(sourceFilenameWildcards, config)
        {
            _insertMFilesValuesConfigs = insertMFilesValuesConfigs;
        }

        /// <inheritdoc/>
        protected override void ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, CopyModeExt copyMode,
            out ObjectFileForUpdate updatedFile, ObjVer sourceObj = null, ObjectFile sourceFile = null)
        {
            updatedFile = null;
            // Placeholders in every config are expanded against this object version.
            var objVer = new MFiles.VAF.Common.ObjVerEx(vault, obj);
            // A null config collection becomes an empty list, so the loop below runs zero times.
            var insertMFilesValuesConfigsList = InsertMFilesValuesConfigs?.ToList() ?? new List<InsertMFilesValuesConfig>();
            
            if (objFile == null)
            {
                return;
            }

            Stream stream = null;
            using (var temporaryFileDownloadLocation = new UniqueTmpFileDownloadLocation())
            {
                temporaryFileDownloadLocation.CleanDirectoryOnDisposal = true;
                var targetFile = temporaryFileDownloadLocation.DownloadFile(objFile, vault).TargetFile;
                
                // The downloaded file is opened read-write and becomes the first input of the
                // writer chain.
                stream = targetFile.Open(System.IO.FileMode.Open, FileAccess.ReadWrite);
                for (int i = 0; i < insertMFilesValuesConfigsList.Count; i++)
                {
                    var insertMFilesValuesConfig = insertMFilesValuesConfigsList[i];
                    var expandedValues = ExpandedPlaceholder(insertMFilesValuesConfig, objVer)?.ToList();
                    // An empty expansion, including a failure that ExpandedPlaceholder caught,
                    // skips only this config; the stream from earlier configs is kept.
                    if (expandedValues == null || !expandedValues.Any())
                    {
                        Log.Trace("No data to insert. Skipping Action[{ActionIdx}].", i);
                        continue;
                    }

                    // The writer's first returned stream replaces stream and feeds the next
                    // config, so with configs A then B, B writes into the document A already
                    // produced.
                    stream = new MFiles2WordWriter(
                        vault,
                        new MFiles2WordWriterConfiguration(
                            stream, 
                            targetFile?.FullName,
                            insertMFilesValuesConfig.GetWordIdentifier(),
                            insertMFilesValuesConfig.GetWordTarget(),
                            insertMFilesValuesConfig.GetWordFormat(),
                            insertMFilesValuesConfig.WordRow,
                            insertMFilesValuesConfig.WordColumn
                        )
                    ).WriteData(expandedValues).FirstOrDefault();
                }
            }

            // If every config was skipped, stream is still the opened download, so the unchanged
            // file is returned as the update and logged as a success.
            if (stream != null)
            {
                Log.Info("Rule action sucesfully inserted M-Files values in word file {FileName}", ((IObjectFile)objFile).GetNameForFileSystem());
                updatedFile = new ObjectFileForUpdate(objFile, stream);
                return;
            }
            
            Log.Warn("Rule action failed to insert M-Files values in word file {FileName}", ((IObjectFile)objFile).GetNameForFileSystem());
        }

        /// <summary>
        /// Turns one config's CellValue into the strings to write: either a single expanded text,
        /// or the lookup values of an expanded placeholder shaped by the config's multi-value
        /// behaviour.
        /// </summary>
        private IEnumerable<string> ExpandedPlaceholder(InsertMFilesValuesConfig config, MFiles.VAF.Common.ObjVerEx source)
        {
            try
            {
                switch (config.ValueType)
                {
                    case WordWriter.Config.InsertMFilesValues.ValueType.StringAfterExpansion:
                        // This branch always yields exactly one string, even when the expanded
                        // text is empty.
                        return new List<string> { source.ExpandPlaceholderText(config.CellValue) };
                    case WordWriter.Config.InsertMFilesValues.ValueType.Lookup:
                        // A null expansion result or a result with no lookups becomes an empty
                        // list, which is still passed to Expand.
                        var lookups = source.ExpandPlaceholders(config.CellValue)?.GetExpandedValues<MFilesAPI.Lookup>()?.ToList() ?? new List<Lookup>();
                        return config.MultiValueBehaviour.Expand(lookups);
                    default:
                        // Thrown inside the try, so an unknown value type is logged and treated as
                        // no data instead of failing the whole action.
                        throw new Exceptions.WordWriterException($"Invalid value type option {config.ValueType}");
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Failed expanding placeholder {Placeholder} for object {ObjVerStr}", config.CellValue, source?.TryGetObjVerString());
                // Any failure comes back as an empty list, which the caller treats as nothing to
                // insert for this config.
                return new List<string>();
            }
        }
    }

    /// <summary>
    /// File action used to insert tables in word documents based on <see cref="InsertTableActionConfig"/> configurations
    /// </summary>
    public class InsertTableFileAction : FileAction
    {
        private readonly IEnumerable<InsertTableActionConfig> _insertTableConfigs;

        private IEnumerable<InsertTableActionConfig> InsertTableConfigs => _insertTableConfigs;

        public InsertTableFileAction(IEnumerable<InsertTableActionConfig> insertTableConfigs, IEnumerable<string> sourceFilenameWildcards, Configuration config) : base(sourceFilenameWildcards, config)
        {
            _insertTableConfigs = insertTableConfigs;
        }

        protected override void ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, CopyModeExt copyMode, out ObjectFileForUpdate updatedFile, ObjVer sourceObj = null, ObjectFile sourceFile = null)
        {
            updatedFile = null;
            var objVer = new MFiles.VAF.Common.ObjVerEx(vault, obj);
            // Null becomes an empty list; the loop then runs zero times and the opened download is
            // returned unchanged.
            var insertTablesConfigList = InsertTableConfigs?.ToList() ?? new List<InsertTableActionConfig>();
            
            if (objFile == null)
            {
                return;
            }

            Stream stream;
            using (var temporaryFileDownloadLocation = new UniqueTmpFileDownloadLocation())
            {
                temporaryFileDownloadLocation.CleanDirectoryOnDisposal = true;
                // The downloaded file, opened read-write, is the input for the first table.
                stream = temporaryFileDownloadLocation.DownloadFile(objFile, vault).TargetFile.Open(System.IO.FileMode.Open, FileAccess.ReadWrite);
                foreach (var tableActionConfig in insertTablesConfigList)
                {
                    Log.Debug("Inserting table {Table} in word file {FileName}", tableActionConfig.TableName, ((IObjectFile)objFile).GetNameForFileSystem());
                    // Rows come from the table's configured search, evaluated against the current
                    // object.
                    var dataTable = TargetSearch.GetDataTable(tableActionConfig.TableData, objVer, 0);
                    // Only the first property flagged GroupBy decides the grouping column and
                    // whether that column is hidden.
                    var (groupByColumn, hideGroupByColumn) = GetGroupByColumn(vault, tableActionConfig);
                    var insertTableConfig = new InsertTableConfig(
                        stream, 
                        tableActionConfig.TableName,
                        dataTable,
                        groupByColumn,
                        hideGroupByColumn,
                        tableActionConfig.IncludeHeader,
                        0,
                        tableActionConfig.EnumerateRows,
                        tableActionConfig.EnumerationColumnName
                    );
                    // Same chaining as the values action: each table is inserted into the stream
                    // that the previous table produced.
                    stream = new Table2WordWriter().WriteData(insertTableConfig).FirstOrDefault();
                    Log.Debug("Inserted table {Table} in word file {FileName}", tableActionConfig.TableName, ((IObjectFile)objFile).GetNameForFileSystem());
                }
            }
            
            if (stream != null)
            {
                Log.Info("Rule action sucessfully inserted table in word file {FileName}", ((IObjectFile)objFile).GetNameForFileSystem());
                updatedFile = new ObjectFileForUpdate(objFile, stream);
                return;
            }
            
            Log.Warn("Rule action failed to insert table in word file {FileName}", ((IObjectFile)objFile).GetNameForFileSystem());
        }

        /// <summary>
        /// Scans PropertiesForExport in order and returns the first GroupBy property's name with
        /// its hide flag, or (null, false) when none is flagged. Name receives the 1-based
        /// position, so a flagged third entry calls Name(vault, 3).
        /// </summary>
        private static (string, bool) GetGroupByColumn(Vault vault, InsertTableActionConfig config)
        {
            PropertyForExport groupByProperty = null;
            int i = 0;
            while (i < config.TableData.PropertiesForExport.Count())
            {
                groupByProperty = config.TableData.PropertiesForExport.ElementAtOrDefault(i);
                // Null entries from ElementAtOrDefault are passed over rather than dereferenced.
                if (groupByProperty != null && groupByProperty.GroupBy)
                {
                    return (groupByProperty.Name(vault, i + 1), groupByProperty.HideGroupByColumn);
                }

                i++;
            }

            return (null, false);
        }
    }
}
