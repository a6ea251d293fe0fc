/*
 * Decides how a generated report file is written back to a vault object. Configuration picks the
 * mode, and ObjectFileModifyFactory turns it into an action object that holds the target object,
 * the report stream and either a file name or a wildcard. The editor shows only the field used by
 * the selected mode, and the factory reads only that field.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Vault
{
    [DataContract]
    public class VaultExportDestination
    {
        [DataMember(Order = 1, Name = "Type")]
        [JsonConfEditor(Label = "Type", HelpText = "Controls how generated report file will be added to object. \nWhen AddAsAdditionalFile is selected, report will be added as a new file to object. \nWhen ReplaceExistingFile is selected, report will replace existing file on object.", IsRequired = false, DefaultValue = FileExportType.AddAsAdditionalFile)]
        public FileExportType Type { get; set; } = FileExportType.AddAsAdditionalFile;

        /// <summary>
        /// Read only in replace mode, where it is passed to ObjectFileReplace; it defaults to "*".
        /// </summary>
        [DataMember(Order = 2, Name = "FilenameWildcard")]
        [JsonConfEditor(Label = "Filename wildcard", HelpText = "Filename wildcard used to select file on object that the report will replace.", IsRequired = false, TypeEditor = "placeholderText", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Type' && .value == 'ReplaceExistingFile' } }", DefaultValue = "*")]
        public string FilenameWildcard { get; set; } = "*";

        /// <summary>
        /// Read only in append mode; the editor hides it when Type is ReplaceExistingFile.
        /// </summary>
        [DataMember(Order = 2, Name = "Filename")]
        [JsonConfEditor(Label = "Filename", HelpText = "Report file filename.", IsRequired = false, TypeEditor = "placeholderText", HideWhen = ".parent{ ._children{ .key == 'Type' && .value == 'ReplaceExistingFile' } }", Hidden = false)]
        public string Filename { get; set; }

        /// <summary>
        /// The stream is handed on here and not read; filesForModification reaches only the replace
        /// action.
        /// </summary>
        public Reporting.DataExporters.Vault.IObjectFileModifyAction ObjectFileModifyFactory(ObjVerEx obj, Stream fileData, System.Collections.Generic.IEnumerable<ObjectFile> filesForModification)
        {
            switch (Type)
            {
                case FileExportType.ReplaceExistingFile:

                    return new Reporting.DataExporters.Vault.ObjectFileReplace(obj, filesForModification, fileData, FilenameWildcard);

                case FileExportType.AddAsAdditionalFile:

                    return new Reporting.DataExporters.Vault.ObjectFileAppend(obj, fileData, Filename);
                default:

                    // Reached for any FileExportType value other than the two handled, such as an
                    // out-of-range integer read from configuration.
                    throw new ArgumentOutOfRangeException("Type", "Invalid Object file export type set in configuration.");
            }
        }
    }
}
