using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Target;

namespace Fenleno.ExtensionKit.Modules.EmailNotifications.Config
{
	/// <summary>
	/// Configuration for saving email data into properties.
	/// </summary>
	[DataContract]
	public class SaveEmailPropertiesConfiguration
	{
		/// <summary>
		/// Type of object which will be changed.
		/// </summary>
		[DataMember(Order = 1, Name = "SaveTo", IsRequired = false)]
		[JsonConfEditor(
			Label = "Save to",
			IsRequired = true,
			DefaultValue = ValueFromExt.Source,
			TypeEditor = "options",
			Options = "{selectOptions:[{ label:\"Source\", value:\"Source\" },{ label:\"Vault search\", value:\"VaultSearch\" },{ label:\"Specify\", value:\"Specify\" },{ label:\"Reference\", value:\"Reference\" }]}",
			HelpText = "Defines which object receives the extracted email property values."
		)]
		public ValueFromExt SaveTo { get; set; }

		/// <summary>
		/// Change object specification.
		/// </summary>
		[DataMember(Order = 2, Name = "SpecifySearch", IsRequired = false)]
		[JsonConfEditor(Label = "Specify search", Hidden = true,
			ShowWhen = ".parent._children{.key == 'SaveTo' && .value == 'Specify'}",
			HelpText = "Search configuration used to find objects whose properties will be updated."
		)]
		public EmailSpecifySearchConfiguration SpecifySearch { get; set; }

		/// <summary>
		/// References specification, for custom relationship processes.
		/// </summary>
		[DataMember(Order = 3, Name = "MultiLevelReferences")]
		[JsonConfEditor(IsRequired = false, Hidden = true, Label = "Multi-level References",
			ChildName = "Multi-level Reference",
			HelpText = "Setup multi-level reference connections between objects for finding targets.",
			ShowWhen = ".parent._children{.key == 'SaveTo' && .value == 'Reference'}")]
		public IEnumerable<TargetObjectMultiLevel> MultiLevelReferences { get; set; }

		/// <summary>
		/// Property settings.
		/// </summary>
		[DataMember(Order = 10, Name = "Properties", IsRequired = false)]
		[JsonConfEditor(Label = "Properties", ChildName = "Property", IsRequired = false,
			HelpText = "Maps email values or static values to M-Files properties.")]
		public IEnumerable<EmailMetadataPropertySetterConfiguration> Properties { get; set; } = new List<EmailMetadataPropertySetterConfiguration>();
	}
}
