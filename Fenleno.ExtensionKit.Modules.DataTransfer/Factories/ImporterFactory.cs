using System;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;
using Fenleno.ExtensionKit.Modules.DataTransfer.DuplicateDetection;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import;
using Fenleno.ExtensionKit.Modules.DataTransfer.Mapping;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Factories
{
    /// <summary>
    /// Produces object transfer types (e.g. importers).
    /// </summary>
    public static class ImporterFactory
    {
        /// <summary>
        /// Returns the appropriate instance of <see cref="IImporter"/> based on the specified arguments.
        /// </summary>
        /// <param name="config">The import configuration.</param>
        /// <param name="vault"></param>
        public static IImporter GetImporter(Config.Import config, Vault vault)
        {
            // Unlike export, import does not check a transport type before choosing the importer.
            if (config == null)
                throw new DataTransferException("Import not configured.");

            var importType = config.ImportType;

            switch (importType)
            {
                // File-only import takes no vault and uses no mapping settings; only the metadata
                // paths pass the vault on.
                case TransferType.Files:
                    return GetFileImporter(config);
                case TransferType.Metadata:
                    return GetObjectImporter(config, vault, false);
                case TransferType.FilesAndMetadata:
                    return GetObjectImporter(config, vault, true);
                default:
                    // The null-conditional is never needed here, because config was already
                    // checked for null above.
                    throw new DataTransferException($"Unrecognized import type: {config?.ImportType}.");
            }
        }

        /// <summary>
        /// Returns the appropriate instance of <see cref="IImporter"/> for the specified <paramref name="config"/> to import only files.
        /// </summary>
        /// <param name="config">The import configuration.</param>
        private static IImporter GetFileImporter(Config.Import config)
        {
            if (config == null)
                throw new DataTransferException("Import not configured.");

            // The object type must be present, non-empty and resolvable to an ID, because files
            // are created as objects of this type.
            if (config.ImportFileAsObjType == null || config.ImportFileAsObjType.IsEmpty || !config.ImportFileAsObjType.IsIDAvailable)
                throw new DataTransferException("Object type for import not configured.");

            var shortcut = config.Shortcut;
            // A missing shortcut section is replaced by a default instance, so the shortcut
            // settings below take the Config.Shortcut defaults instead of throwing on null.
            if (shortcut == null)
            {
                shortcut = new Config.Shortcut();
            }

            DuplicateDetectionSettings duplicateDetectionSettings = new DuplicateDetectionSettings(config);
            // The shortcut values are set by the initializer after the FileImportSettings
            // constructor has run, so they override anything that constructor set for them.
            FileImportSettings importSettings = new FileImportSettings(config)
            {
                ShortcutType = shortcut.ShortcutType,
                ShortcutLinkAction = shortcut.ShortcutLinkAction,
                ShortcutLinkTargetPlatform = shortcut.ShortcutLinkTargetPlatform
            };

            // Class, folder, file attribute properties and static properties are passed as
            // configured, without checks here.
            return new FileImporter(config.ImportFileAsObjType, config.ImportFileAsObjClass, config.Folder, importSettings, duplicateDetectionSettings, config.FileAttributeProperties, config.StaticProperties);
        }

        /// <summary>
        /// Returns the appropriate instance of <see cref="IImporter"/> for the specified <paramref name="config"/> to import objects with metadata.
        /// </summary>
        /// <param name="config">The import configuration.</param>
        /// <param name="vault"></param>
        /// <param name="importFiles">Indicates whether object files should be imported.</param>
        /// <returns></returns>
        private static IImporter GetObjectImporter(Config.Import config, Vault vault, bool importFiles)
        {
            if (config == null)
                throw new DataTransferException("Import not configured.");

            // This constructor throws ArgumentNullException on a null config; the check above
            // keeps callers seeing DataTransferException instead.
            ObjectImportSettings importSettings = new ObjectImportSettings(config);

            MappingSettings mappingSettings = null;

            // The mapping is built from the vault passed in, so a metadata import needs a vault
            // where a file-only import does not.
            mappingSettings = new MappingSettings(config, vault);

            DuplicateDetectionSettings duplicateDetectionSettings = new DuplicateDetectionSettings(config);

            // importFiles is true only for FilesAndMetadata, so a Metadata import reads the
            // metadata without the object files.
            return config.MetadataFormat.CreateObjectImporter(importFiles, config.Folder, importSettings, duplicateDetectionSettings, mappingSettings, config.FileAttributeProperties, config.StaticProperties);
        }

        /// <summary>
        /// Creates an <see cref="ObjectImporter"/> instance for the specified <paramref name="format"/>.
        /// </summary>
        /// <param name="format">The metadata format.</param>
        /// <param name="importObjectFiles">Determines if importers should also import object-files.</param>
        /// <param name="folder">The import folder.</param>
        /// <param name="fileTransportSettings"></param>
        /// <param name="mappingSettings"></param>
        /// <param name="duplicateDetectionSettings"></param>
        /// <param name="fileAttributeProperties"></param>
        /// <param name="staticProperties"></param>
        /// <returns>Instance of <see cref="ObjectImporter"/>.</returns>
        private static ObjectImporter CreateObjectImporter(this MetadataFormat format, bool importObjectFiles, string folder, ObjectImportSettings fileTransportSettings = null, DuplicateDetectionSettings duplicateDetectionSettings = null, MappingSettings mappingSettings = null, System.Collections.Generic.IEnumerable<ImportedObjectFileAttributeProperty> fileAttributeProperties = null, System.Collections.Generic.IEnumerable<Fenleno.ExtensionKit.Common.Config.Common.PropertySetters.StaticPropertySetter> staticProperties = null)
        {
            // Like the exporter factory, only Json is handled; any other format throws
            // ArgumentOutOfRangeException.
            switch (format)
            {
                case MetadataFormat.Json:
                    return new JsonObjectImporter(importObjectFiles, folder, fileTransportSettings, duplicateDetectionSettings, mappingSettings, fileAttributeProperties, staticProperties);
                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, $"Invalid metadata format {format}.");
            }
        }
    }
}
