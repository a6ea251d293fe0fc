/*
 * Imports objects whose metadata arrives as JSON, keeping all of ObjectImporter's behaviour and
 * supplying only the format name and the parser. LoadObject deserializes the metadata text and
 * converts the result into the canonical object model using the current connection.
 */
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import.Attributes;
using Fenleno.ExtensionKit.Modules.DataTransfer.DuplicateDetection;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import.ImportSettings;
using Fenleno.ExtensionKit.Modules.DataTransfer.Mapping;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json;
using System;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.Importers
{
 	public class JsonObjectImporter : ObjectImporter
	{
		public JsonObjectImporter(
			bool importObjectFiles,
			string folder,
			ObjectImportSettings fileTransportSettings = null,
			DuplicateDetectionSettings duplicateDetectionSettings = null,
			MappingSettings mappingSettings = null,
			IEnumerable<ImportedObjectFileAttributeProperty> fileAttributeProperties = null,
			IEnumerable<StaticPropertySetter> staticProperties = null)
			: base(
					  importObjectFiles,
					  folder,
					  fileTransportSettings,
					  duplicateDetectionSettings,
					  mappingSettings,
					  fileAttributeProperties,
					  staticProperties)
		{
		}

		protected override string FileFormat => "json";

		/// <summary>
		/// Parsing and conversion are wrapped separately, so the ImportException message names the
		/// step that failed, and the original exception is kept as the inner exception. Metadata
		/// that deserializes to null, such as the JSON text null, yields a null object instead of
		/// an exception.
		/// </summary>
		protected override DTObject LoadObject(string metadata)
		{
			DTJsonObject jsonObject = null;
			try
			{
				jsonObject = JsonConvert.DeserializeObject<DTJsonObject>(metadata);
			}
			catch (Exception ex)
			{
				throw new ImportException("Unable to load JSON metadata object.", ex);
			}

			try
			{
				return jsonObject?.ToCanonical(Connection);
			}
			catch (Exception ex)
			{
				throw new ImportException("Unable to convert JSON metadata object to canonical format.", ex);
			}
		}
	}
}
