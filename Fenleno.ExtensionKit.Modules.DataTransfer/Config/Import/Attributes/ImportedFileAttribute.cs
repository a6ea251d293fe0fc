/*
 * Describes two configuration entries, serialized by DataContract and edited in the VAF JSON
 * configuration editor, that copy a file attribute into an M-Files text or multi-line text
 * property. Each entry is named in the editor by its object property. The full variant uses
 * ImportedFileAttribute and carries a regex pattern. The simple variant uses
 * ImportedFileSimpleAttribute and has no pattern.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.FileTransfer;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import.Attributes
{
	[DataContract]
	[JsonConfEditor(NameMember = nameof(ObjectProperty))]
	public class ImportedObjectFileAttributeProperty
	{
		[DataMember(Order = 1, Name = "FileAttribute")]
		[JsonConfEditor(IsRequired = true, Label = "File attribute", HelpText = "File attribute to set as object property.")]
		public ImportedFileAttribute? FileAttribute { get; set; }


		/// <summary>
		/// The field stays hidden unless the sibling FileAttribute is FilePathRegex or
		/// FilenameRegex. Only those two attributes read it, and their helpers throw
		/// FileTransferException when it is blank and there is a path or filename to match.
		/// </summary>
		[DataMember(Order = 2, Name = "RegexPattern")]
		[JsonConfEditor(IsRequired = false, Label = "Regex pattern", HelpText = "Regex pattern to use.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'FileAttribute' && .value == 'FilePathRegex' } ||" +
			"._children{ .key == 'FileAttribute' && .value == 'FilenameRegex' } }")]
		public string RegexPattern { get; set; }

		/// <summary>
		/// Order 10 leaves room for new members between it and the attribute fields without
		/// changing the serialized order.
		/// </summary>
		[DataMember(Order = 10, Name = "ObjectProperty")]
		[MFPropertyDef(Datatypes = new[] { MFilesAPI.MFDataType.MFDatatypeText, MFilesAPI.MFDataType.MFDatatypeMultiLineText })]
		[JsonConfEditor(IsRequired = true, Label = "Object property", HelpText = "Object property to set.")]
		public MFIdentifier ObjectProperty { get; set; }
	}

	[DataContract]
	[JsonConfEditor(NameMember = nameof(ObjectProperty))]
	public class ImportedObjectFileSimpleAttributeProperty
	{
		/// <summary>
		/// Only host name, file path and filename can be chosen here, so this entry needs no regex
		/// field.
		/// </summary>
		[DataMember(Order = 1, Name = "FileAttribute")]
		[JsonConfEditor(IsRequired = true, Label = "File attribute", HelpText = "File attribute to set as object property.")]
		public ImportedFileSimpleAttribute? FileAttribute { get; set; }

		[DataMember(Order = 10, Name = "ObjectProperty")]
		[MFPropertyDef(Datatypes = new[] { MFilesAPI.MFDataType.MFDatatypeText, MFilesAPI.MFDataType.MFDatatypeMultiLineText })]
		[JsonConfEditor(IsRequired = true, Label = "Object property", HelpText = "Object property to set.")]
		public MFIdentifier ObjectProperty { get; set; }
	}
}
