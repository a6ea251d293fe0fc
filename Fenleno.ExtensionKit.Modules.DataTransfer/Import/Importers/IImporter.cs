/*
 * An importer first lists the identifiers found for a given folder structure and metadata format.
 * It then imports one or many of them into a vault, returning a string describing what was
 * imported and a parent flag.
 */
using System.Collections.Generic;
using MFiles.VAF;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.Importers
{
	public interface IImporter
	{
		IEnumerable<string> GetObjectsForImport(DataTransferFolderStructure folderStructure, MetadataFormat metadataFileFormat);
		(string importedObjectsString, bool isParent) Import(Vault vault, IEnumerable<string> identifiers);
		(string importedObjectsString, bool isParent) Import(Vault vault, string identifier);
		IEnumerable<string> GetFilesForImport(DataTransferFolderStructure folderStructure);
	}
}
