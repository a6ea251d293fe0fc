using System;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Export;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Factories
{
    /// <summary>
    /// Produces object transfer types (e.g. exporters).
    /// </summary>
    public static class ExporterFactory
    {
        /// <summary>
        /// Returns the appropriate instance of <see cref="ObjectExporter"/> based on the specified arguments.
        /// </summary>
        /// <param name="config">The export configuration.</param>
        public static ObjectExporter GetExporter(Config.Export config)
        {
            // Both a missing config and a missing transport type give the same message, so callers
            // see one "not configured" error for either case.
            if (config == null)
                throw new DataTransferException("Export not configured.");

            var transportType = config.TransportType;

            if (transportType == null)
                throw new DataTransferException("Export not configured.");

            // One settings instance is built before the switch and shared by whichever exporter is
            // chosen.
            var fileTransportSettings = new ExportSettings(config);

            switch (config.ExportType)
            {
                // The two flags map the transfer type to (exportFiles, exportMetadata):
                // FilesAndMetadata is (true, true), Files is (true, false) and Metadata is (false,
                // true). No type passes (false, false).
                case TransferType.FilesAndMetadata:
                    return config.MetadataFormat.CreateExporter(true, true, config.Folder, fileTransportSettings);
                case TransferType.Files:
                    return config.MetadataFormat.CreateExporter(true, false, config.Folder, fileTransportSettings);
                case TransferType.Metadata:
                    return config.MetadataFormat.CreateExporter(false, true, config.Folder, fileTransportSettings);
                default:
                    // Any ExportType value outside the three handled cases, including an undefined
                    // cast value, ends here rather than producing an exporter.
                    throw new DataTransferException($"Unrecognized export type: {config.ExportType}.");
            }
        }

        /// <summary>
        /// Creates an <see cref="ObjectExporter"/> instance for the specified <paramref name="format"/>.
        /// </summary>
        /// <param name="format">The metadata format.</param>
        /// <param name="exportFiles">Determines if exporters should also export user-files.</param>
        /// <param name="exportMetadata">Determines whether metadata should be included with the exports.</param>
        /// <param name="folder">The export folder.</param>
        /// <param name="fileTransportSettings"></param>
        /// <returns>Instance of <see cref="ObjectExporter"/>.</returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        private static ObjectExporter CreateExporter(this MetadataFormat format, bool exportFiles, bool exportMetadata, string folder, ExportSettings fileTransportSettings = null)
        {
            // Json is the only format handled; adding a MetadataFormat value needs a matching case
            // here or it throws ArgumentOutOfRangeException rather than DataTransferException.
            switch (format)
            {
                case MetadataFormat.Json:
                    return new JsonObjectExporter(exportFiles, exportMetadata, folder, fileTransportSettings);
                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, $"Invalid metadata format {format}.");
            }
        }
    }
}
