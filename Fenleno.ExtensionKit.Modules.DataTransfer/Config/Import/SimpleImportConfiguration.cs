/*
 * Reduced import configuration that uses the simple file attribute entries. It overrides the
 * prefix separator, prefix regex and object id expression without DataMember or editor attributes
 * of its own. Its folder structure defaults to Flat.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import.Attributes;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import
{
	[DataContract]
    public class SimpleImportConfiguration : BaseImportConfiguration
	{
		/// <summary>
		/// Shares the serialized name and Order with the complex variant, but entries here cannot
		/// use regex patterns or the import prefix.
		/// </summary>
		[DataMember(Order = 113, Name = "ImportedObjectFileAttributeProperties")]
		[JsonConfEditor(IsRequired = false, ChildName = "File attribute property", Label = "File attribute properties", HelpText = "Object properties to set from imported file attributes.")]
		public IEnumerable<ImportedObjectFileSimpleAttributeProperty> FileAttributeProperties { get; set; }

		public override string PrefixFileNameSeparator { get; set; }

		public override string ImportRegexExpression { get; set; }

		public override EkPlaceholderText ExportObjectIdExpression { get; set; }

		public override DataTransferFolderStructure FolderStructure { get; set; } = DataTransferFolderStructure.Flat;

	}
}
