/*
 * Resolves the reduced set of file attributes (host name, file path, filename) to strings by
 * calling the shared helpers in ImportedFileAttributeExtensionsBase. No regex pattern or import
 * prefix is needed. Any other enum value throws ArgumentOutOfRangeException.
 */
using System;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.FileTransfer;
using NLog;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import.Attributes
{
    public static class ImportedFileSimpleAttributeExtensions
	{


		/// <summary>
		/// For the same path and connection, the results match the corresponding
		/// ImportedFileAttribute cases.
		/// </summary>
		public static string GetAttributeValue(this ImportedFileSimpleAttribute attribute, FileSystemConnection connection, string filePath)
		{
			switch (attribute)
			{
				case ImportedFileSimpleAttribute.HostName:
					return ImportedFileAttributeExtensionsBase.GetHostName(connection);
				case ImportedFileSimpleAttribute.FilePath:
					return ImportedFileAttributeExtensionsBase.GetFilePath(filePath);	
				case ImportedFileSimpleAttribute.Filename:
					return ImportedFileAttributeExtensionsBase.GetFilename(connection, filePath);
				default:
					throw new ArgumentOutOfRangeException(nameof(attribute), attribute, "Invalid file attribute");
			}
		}

	}
}
