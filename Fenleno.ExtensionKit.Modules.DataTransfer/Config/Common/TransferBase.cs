/*
 * Sits between the shared file-transfer base class and the concrete export or import settings of
 * this module. It declares abstract members for the filename separator, import regex, object id
 * expression, folder structure and folder path, so transfer code can read them from either
 * direction.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.FileTransfer.Config;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Common
{
	[DataContract]
	public abstract class TransferBase : Fenleno.ExtensionKit.Common.FileTransfer.Config.TransferBase
	{
		public abstract string PrefixFileNameSeparator { get; set; }
		public abstract string ImportRegexExpression { get; set; }
		public abstract EkPlaceholderText ExportObjectIdExpression { get; set; }
		public abstract DataTransferFolderStructure FolderStructure { get; set; }
		public abstract EkPlaceholderText Folder { get; set; }
	}
}
