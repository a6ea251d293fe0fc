using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Export
{
    /// <summary>
    /// Provides support for export of <see cref="Models.Dto.Object.DTObject"/> objects to JSON format.
    /// </summary>
    public class JsonObjectExporter : ObjectExporter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JsonObjectExporter"/> class.
        /// </summary>
        /// <param name="exportFiles">Indicates whether exporter should also export object-files.</param>
        /// <param name="exportMetadata"></param>
        /// <param name="folder">The path of the folder where the files should be exported.</param>
        /// <param name="fileTransportSettings"></param>
        public JsonObjectExporter(bool exportFiles, bool exportMetadata, string folder, ExportSettings fileTransportSettings = null) : base(exportFiles, exportMetadata, folder, fileTransportSettings)
        {
        }

        /// <inheritdoc />
        protected override string FileFormat => "json";

        /// <inheritdoc />
        protected override string GenerateMetadata(DTObject dto)
        {
            var jsonObject = new DTJsonObject(dto);
            // New serializer settings are built for every object; only the enum converter is
            // added, and everything else uses Newtonsoft defaults.
            var serializerSettings = new JsonSerializerSettings
            {
                Converters = new List<JsonConverter>
                {
                    new StringEnumConverter()
                }
            };

            // Indented formatting gives one member per line, which makes larger files but ones
            // that are easy to read and compare.
            return JsonConvert.SerializeObject(jsonObject, Formatting.Indented, serializerSettings);
        }
    }
}
