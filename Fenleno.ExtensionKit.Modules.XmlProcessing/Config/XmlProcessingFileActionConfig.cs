/*
 * Configures one file action in an Xml processing rule: Action picks the operation, and
 * GetActionSettings maps it to the matching settings object, either RemoveElement or AddElement.
 * Both settings objects are created with each new instance, and the editor reveals only the one
 * whose key matches the chosen Action.
 */
#region Namespace imports

	using System;
	using System.Linq;
    using System.Runtime.Serialization;
	using MFiles.VAF;
	using MFiles.VAF.Configuration;
	using System.Xml;
	using System.Xml.XPath;

	using MFilesAPI;
    using Fenleno.ExtensionKit.Common.Config.Common;
    using Fenleno.ExtensionKit.Common.Config.Common.Rules;
    using Fenleno.ExtensionKit.Common.Config.Common.Target;
    using Fenleno.ExtensionKit.Modules.XmlProcessing.Enums;
    using Fenleno.ExtensionKit.Modules.XmlProcessing.Config.ActionSettings;

#endregion

namespace Fenleno.ExtensionKit.Modules.XmlProcessing.Config
{
    [DataContract]
    public class XmlProcessingFileActionConfig : FileActionConfig
    {
        [DataMember(Order = 3, Name = "Action")]
        [JsonConfEditor(
            IsRequired = true,
            Label = "Action",
            HelpText = "Type of action."
        )]
        public XmlActionType? Action { get; set; }

        /// <summary>
        /// Marked IgnoreDataMember, so MapMode is not written to or read from this class's
        /// serialized configuration.
        /// </summary>
        [IgnoreDataMember]
        public override CopyModeExt MapMode { get; set; }

        /// <summary>
        /// A null Action or any other value falls to the discard arm and yields null, so callers
        /// must handle a missing settings object; for example Action = AddElement returns the
        /// AddElement property.
        /// </summary>
        public override ActionSettingsConfig GetActionSettings() =>
        Action switch
        {
            XmlActionType.RemoveElement => RemoveElement,
            XmlActionType.AddElement => AddElement,
            _ => null // fallback cas
        };

        [DataMember(Order = 10, Name = "RemoveElement")]
        [JsonConfEditor(
            Label = "Configuration",
            Hidden = true,
            HelpText = "Define Xml element which will be removed from the Xml file.",
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'RemoveElement' }"
        )]
        public RemoveElementSettingsConfig RemoveElement { get; set; } = new RemoveElementSettingsConfig();

        [DataMember(Order = 11, Name = "AddElement")]
        [JsonConfEditor(
            Label = "Configuration",
            Hidden = true,
            HelpText = "Define Xml element which will be inserted in the Xml file.",
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'AddElement' }"
        )]
        public AddElementSettingsConfig AddElement { get; set; } = new AddElementSettingsConfig();

    }
}
