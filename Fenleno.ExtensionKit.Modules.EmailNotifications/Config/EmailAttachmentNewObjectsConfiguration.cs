using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.EmailNotifications.Config
{
	/// <summary>
	/// Configuration for creating new objects from email attachments.
	/// </summary>
	[DataContract]
	public class EmailAttachmentNewObjectsConfiguration
	{
		/// <summary>
		/// Type of object created from email attachments.
		/// </summary>
		[DataMember(Order = 2, Name = "ObjectType", IsRequired = false)]
		[MFObjType(AllowEmpty = true, Required = false)]
		[JsonConfEditor(Label = "Object type", HelpText = "Type of object created from email attachments.")]
		public MFIdentifier ObjType { get; set; }

		/// <summary>
		/// Object class of created objects.
		/// </summary>
		[DataMember(Order = 3, Name = "ObjectClass", IsRequired = false)]
		[MFClass(AllowEmpty = true, Required = false)]
		[MFSubstructureReference(Label = "Object class",
			FilterReferencePath = ".parent._children{.key == 'ObjectType'}")]
		public MFIdentifier Class { get; set; }

		/// <summary>
		/// Creates each attachment as separate object
		/// </summary>
		[DataMember(Order = 1, Name = "CreateEachAttachmentAsSeparateObject", IsRequired = false)]
		[JsonConfEditor(
			Label = "Create each attachment as separate object",
			DefaultValue = true,
			IsRequired = false,
			HelpText = "When enabled, each attachment is created as a separate M-Files object. When disabled, all attachments are added to one object."
		)]
		public bool CreateEachAttachmentAsSeparateObject { get; set; } = true;

		/// <summary>
		/// Creates the new object as single-file document.
		/// </summary>
		[DataMember(Order = 20, Name = "CreateAsSFD", IsRequired = false)]
		[JsonConfEditor(
			Label = "Create as single-file document",
			DefaultValue = false,
			IsRequired = false,
			HelpText = "Creates the new object as a single-file document when exactly one file is being saved."
		)]
		public bool CreateAsSfd { get; set; }

		/// <summary>
		/// Properties assigned to newly created objects.
		/// </summary>
		[DataMember(Order = 24, Name = "Properties", IsRequired = false)]
		[JsonConfEditor(
			ChildName = "Property",
			Label = "Properties",
			HelpText = "Properties assigned to newly created objects. Values can be static or extracted from the processed email."
		)]
		public List<EmailAttachmentPropertySetterConfiguration> Properties { get; set; } = new List<EmailAttachmentPropertySetterConfiguration>();
	}
}
