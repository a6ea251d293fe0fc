/*
 * Holds the remove-element operations for a RemoveElement file action;
 * XmlProcessingFileActionConfig.GetActionSettings returns this object as ActionSettingsConfig when
 * Action is RemoveElement, and each entry carries its own XPath selection.
 */
#region Namespace imports

	using System.Collections.Generic;
	using System.Linq;
    using System.Runtime.Serialization;
	using MFiles.VAF;
	using MFiles.VAF.Configuration;
	using System.Xml;
	using System.Xml.XPath;

	using MFilesAPI;
    using Fenleno.ExtensionKit.Common.Config.Common;
    using Fenleno.ExtensionKit.Common.Config.Http.Variables;
    using Fenleno.ExtensionKit.Modules.XmlProcessing.Config.RemoveElement;

#endregion

namespace Fenleno.ExtensionKit.Modules.XmlProcessing.Config.ActionSettings
{
    [DataContract]
    public class RemoveElementSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// Initialized to an empty list, so a new instance reports zero operations instead of a
        /// null collection.
        /// </summary>
        [DataMember(Order = 10, Name = "RemoveElement")]
        [JsonConfEditor(
            Label = "Remove element",
            ChildName = "Remove element",
            HelpText = "Removes all occurrences of the specified Xml element from the Xml file."
        )]
        public IEnumerable<RemoveElementActionConfig> RemoveElement { get; set; } = new List<RemoveElementActionConfig>();
    }
}
