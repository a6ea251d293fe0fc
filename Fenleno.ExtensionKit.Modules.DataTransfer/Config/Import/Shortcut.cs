/*
 * Groups the shortcut settings used when BaseImportConfiguration.CreateShortcut is on: the
 * shortcut kind, the platform its link targets, and the M-Files URL action. Only
 * ShortcutLinkAction has an initializer matching its editor default. The other two take their
 * enum's default value when the object is built in code.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.FileTransfer;
using Fenleno.ExtensionKit.Common.Shortcuts;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import
{
	[DataContract]
    public class Shortcut
    {
		[DataMember(Order = 1, Name = "ShortcutType")]
		[JsonConfEditor(IsRequired = false, DefaultValue = ShortcutType.Windows, Label = "Type of shortcut", HelpText = "Type of shortcut to create.")]
		public ShortcutType ShortcutType { get; set; }

		[DataMember(Order = 2, Name = "ShortcutLinkTargetPlatform")]
		[JsonConfEditor(IsRequired = false, DefaultValue = UrlTargetPlatform.Windows, Label = "Shortcut link target platform", HelpText = "Shortcut link target platform.")]
		public UrlTargetPlatform ShortcutLinkTargetPlatform { get; set; }

		[DataMember(Order = 3, Name = "ShortcutLinkAction")]
		[JsonConfEditor(IsRequired = false, DefaultValue = MFilesURLType.MFilesURLTypeShow, Label = "Shortcut link action", HelpText = "Shortcut link action.")]
		public MFilesURLType ShortcutLinkAction { get; set; } = MFilesURLType.MFilesURLTypeShow;
	}
}
