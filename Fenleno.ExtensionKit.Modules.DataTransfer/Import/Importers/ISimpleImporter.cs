/*
 * A leaner import contract with no folder structure or metadata format. Files are listed without
 * arguments and imported into a vault by path, one or many at a time.
 */
using System.Collections.Generic;
using MFiles.VAF;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.Importers
{
	public interface ISimpleImporter
	{
		(string importedObjectsString, bool isParent) Import(Vault vault, IEnumerable<string> filePaths);
		(string importedObjectsString, bool isParent) Import(Vault vault, string filePath);
		IEnumerable<string> GetFilesForImport();
	}
}
