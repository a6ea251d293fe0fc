/*
 * Object importer for JSON metadata: it reports the format "json" and overrides LoadObject to turn
 * metadata text into a DTObject. The text is deserialized into the JSON model and then converted
 * to canonical form using the importer's Connection. Parse failures and conversion failures each
 * become an ImportException with their own message, keeping the original exception as the inner
 * one.
 */
using MFilesAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.FileTransfer.FileSystem;
using Fenleno.ExtensionKit.Modules.DataTransfer.DuplicateDetection;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Mapping;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import
{
    public class JsonObjectImporter : ObjectImporter
    {
        /// <summary>
        /// Every argument is passed to the base constructor unchanged.
        /// </summary>
        public JsonObjectImporter(bool importObjectFiles, string folder, ObjectImportSettings fileTransportSettings = null, DuplicateDetectionSettings duplicateDetectionSettings = null, MappingSettings mappingSettings = null, IEnumerable<Config.ImportedObjectFileAttributeProperty> fileAttributeProperties = null, IEnumerable<StaticPropertySetter> staticProperties = null) : base(importObjectFiles, folder, fileTransportSettings, duplicateDetectionSettings, mappingSettings, fileAttributeProperties, staticProperties)
        {

        }

        protected override string FileFormat => "json";


        protected override DTObject LoadObject(string metadata)
        {
            DTJsonObject dtJsonObject = null;
            try
            {
                dtJsonObject = JsonConvert.DeserializeObject<DTJsonObject>(metadata);
            }
            catch (Exception ex)
            {
                throw new ImportException("Unable to load JSON metadata object.", ex);
            }

            try
            {
                // If deserialization produced null, for example from the text "null", the method
                // returns null instead of throwing.
                return dtJsonObject?.ToCanonical(this.Connection);
            }
            catch (Exception ex)
            {
                throw new ImportException("Unable to convert JSON metadata object to canonical format.", ex);
            }
        }
    }
}
