using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Modules.EmailNotifications.Config
{
	/// <summary>
	/// Configuration definition for email processing.
	/// </summary>
	[DataContract]
	public class ProcessEmailObjectsConfiguration
	{
		/// <summary>
		/// Extract data from setup.
		/// </summary>
		[DataMember(Order = 1, Name = "ExtractDataFrom", IsRequired = false)]
		[JsonConfEditor(Label = "Extract data from", IsRequired = true, DefaultValue = ValueFromExt.Source,
			ClearOnCopy = false,
			TypeEditor = "options",
			Options = "{selectOptions:[{ label:\"Source\", value:\"Source\" },{ label:\"Vault search\", value:\"VaultSearch\" },{ label:\"Specify\", value:\"Specify\" },{ label:\"Reference\", value:\"Reference\" }]}",
			HelpText = "Defines which object contains the email file that will be processed.")]
		public ValueFromExt ExtractDataFrom { get; set; }

		/// <summary>
		/// Object search parameters specifying.
		/// </summary>
		[DataMember(Order = 2, Name = "SpecifySearch", IsRequired = false)]
		[JsonConfEditor(Label = "Specify search", Hidden = true,
			ShowWhen = ".parent._children{.key == 'ExtractDataFrom' && .value == 'Specify'}",
			HelpText = "Search configuration used to find objects containing email files.")]
		public EmailSpecifySearchConfiguration SpecifySearch { get; set; }

		/// <summary>
		/// References specification, for custom relationship processes.
		/// </summary>
		[DataMember(Order = 3, Name = "MultiLevelReferences")]
		[JsonConfEditor(IsRequired = false, Hidden = true, Label = "Multi-level References",
			ChildName = "Multi-level Reference",
			HelpText = "Setup multi-level reference connections between objects for finding targets.",
			ShowWhen = ".parent._children{.key == 'ExtractDataFrom' && .value == 'Reference'}")]
		public IEnumerable<TargetObjectMultiLevel> MultiLevelReferences { get; set; }

		/// <summary>
		/// Email filename wildcard patterns.
		/// </summary>
		[DataMember(Order = 4, Name = "FilenameWildcards", IsRequired = false)]
		[JsonConfEditor(Label = "Email filename wildcards", ChildName = "Filename wildcard", 
			IsRequired = false,
			HelpText = "Filename wildcard patterns used to select which email files (.eml, .msg) to process. Examples: '*.eml', 'invoice*.msg'. If empty, all email files are processed.")]
		public IEnumerable<EkPlaceholderText> FilenameWildcards { get; set; }

		/// <summary>
		/// Defines how email attachments should be saved.
		/// </summary>
		[DataMember(Order = 10, Name = "SaveAttachments", IsRequired = false)]
		[JsonConfEditor(Label = "Save attachments", ChildName = "Attachment configuration", IsRequired = false,
			HelpText = "Defines how email attachments are selected and saved.")]
		public IEnumerable<SaveEmailAttachmentsConfiguration> SaveAttachments { get; set; } = new List<SaveEmailAttachmentsConfiguration>();

		/// <summary>
		/// Email property mapping configuration.
		/// </summary>
		[DataMember(Order = 20, Name = "SaveProperties", IsRequired = false)]
		[JsonConfEditor(Label = "Save properties", ChildName = "Property configuration", IsRequired = false,
			HelpText = "Defines which email values are saved to M-Files properties.")]
		public IEnumerable<SaveEmailPropertiesConfiguration> SaveProperties { get; set; } = new List<SaveEmailPropertiesConfiguration>();
	}
}
