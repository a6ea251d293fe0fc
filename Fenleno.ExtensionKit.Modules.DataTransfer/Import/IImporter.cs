/*
 * Contract for finding import candidates under a given folder structure, and for importing them
 * into a vault by one identifier or many. Each Import call returns a bool.
 */
using System.Collections.Generic;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import
{
	public interface IImporter
	{
		IEnumerable<string> GetFilesForImport( DataTransferFolderStructure folderStructure );

		IEnumerable<string> GetObjectsForImport( DataTransferFolderStructure folderStructure,
			MetadataFormat metadataFileFormat );

		bool Import( Vault vault, string identifier );

		bool Import( Vault vault, IEnumerable<string> identifiers );
	}
}
