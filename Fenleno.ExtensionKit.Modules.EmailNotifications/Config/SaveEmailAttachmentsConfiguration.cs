using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Modules.EmailNotifications.Enums;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Modules.EmailNotifications.Config
{
	/// <summary>
	/// Configuration for saving email attachments.
	/// </summary>
	[DataContract]
	public class SaveEmailAttachmentsConfiguration
	{
		/// <summary>
		/// Defines whether all attachments or only selected attachments should be saved.
		/// </summary>
		[DataMember(Order = 1, Name = "SaveType", IsRequired = false)]
		[JsonConfEditor(
			Label = "Save type",
			IsRequired = true,
			DefaultValue = EmailAttachmentSaveType.All,
			TypeEditor = "options",
			Options = "{selectOptions:[{ label:\"All\", value:\"All\" },{ label:\"Selected\", value:\"Selected\" }]}",
			HelpText = "Defines whether all email attachments or only selected attachments are saved."
		)]
		public EmailAttachmentSaveType SaveType { get; set; }

		/// <summary>
		/// Selected attachment filenames.
		/// </summary>
		[DataMember(Order = 2, Name = "FilenameWildcards", IsRequired = false)]
		[JsonConfEditor(
			Label = "Filename wildcards",
			ChildName = "Filename wildcard",
			Hidden = true,
			ShowWhen = ".parent._children{.key == 'SaveType' && .value == 'Selected'}",
			HelpText = "Filename wildcard patterns used to select attachments. Examples: '*.pdf', 'Invoice*.*', '*contract*.docx'."
		)]
		public IEnumerable<EkPlaceholderText> FilenameWildcards { get; set; } = new List<EkPlaceholderText>();

		/// <summary>
		/// Defines where selected attachments should be saved.
		/// </summary>
		[DataMember(Order = 3, Name = "SaveTo", IsRequired = false)]
		[JsonConfEditor(
			Label = "Save to",
			IsRequired = true,
			DefaultValue = EmailDataSaveTarget.Source,
			TypeEditor = "options",
			Options = "{selectOptions:[{ label:\"Source\", value:\"Source\" },{ label:\"Vault search\", value:\"VaultSearch\" },{ label:\"New objects\", value:\"NewObjects\" }]}",
			HelpText = "Defines where the selected email attachments are saved."
		)]
		public EmailDataSaveTarget SaveTo { get; set; }

		/// <summary>
		/// Configuration used when attachments are saved to new objects.
		/// </summary>
		[DataMember(Order = 4, Name = "NewObjectsConfiguration", IsRequired = false)]
		[JsonConfEditor(Label = "New objects configuration", Hidden = true,
			ShowWhen = ".parent._children{.key == 'SaveTo' && .value == 'NewObjects'}",
			HelpText = "Configuration for creating new M-Files objects from email attachments.")]
		public EmailAttachmentNewObjectsConfiguration NewObjectsConfiguration { get; set; }
	}
}
