/*
 * Holds the settings for creating a shortcut: the kind of shortcut, the platform a link targets
 * and the action the link performs, each serialized in a fixed order and editable in the
 * configuration editor.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Shortcuts;

using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config
{
    [DataContract]

    public class Shortcut
    {
        private ShortcutType shortcutType;

        [DataMember(Order = 1, Name = "ShortcutType")]
        [JsonConfEditor(IsRequired = false, DefaultValue = ShortcutType.MfLink, Label = "Type of shortcut", HelpText = "Type of shortcut to create.")]
        public ShortcutType ShortcutType { get => shortcutType; set => shortcutType = value; }

        private UrlTargetPlatform shortcutLinkTargetPlatform;

        [DataMember(Order = 2, Name = "ShortcutLinkTargetPlatform")]
        [JsonConfEditor(IsRequired = false, DefaultValue = UrlTargetPlatform.Desktop, Label = "Shortcut link target platform", HelpText = "Shortcut link target platform.")]
        public UrlTargetPlatform ShortcutLinkTargetPlatform { get => shortcutLinkTargetPlatform; set => shortcutLinkTargetPlatform = value; }

        /// <summary>
        /// The field starts at MFURLTypeShow, the same value as the editor default, so a new
        /// instance and a new editor entry both begin with that action.
        /// </summary>
        private MFilesURLType shortcutLinkAction = MFilesURLType.MFURLTypeShow;

        [DataMember(Order = 3, Name = "ShortcutLinkAction")]
        [JsonConfEditor(IsRequired = false, DefaultValue = MFilesURLType.MFURLTypeShow, Label = "Shortcut link action", HelpText = "Shortcut link action.")]

        public MFilesURLType ShortcutLinkAction { get => shortcutLinkAction; set => shortcutLinkAction = value; }
    }
}
