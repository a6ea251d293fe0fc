/*
 * Holds the add-element operations for an AddElement file action;
 * XmlProcessingFileActionConfig.GetActionSettings hands this object back as ActionSettingsConfig
 * when Action is AddElement.
 */
#region Namespace imports

	using System.Collections.Generic;
    using System.Runtime.Serialization;
	using MFiles.VAF;
	using MFiles.VAF.Configuration;
	using System.Xml;
	using System.Xml.XPath;

	using MFilesAPI;
    using Fenleno.ExtensionKit.Common.Config.Common;
    using Fenleno.ExtensionKit.Modules.XmlProcessing.Config.AddElement;

#endregion

namespace Fenleno.ExtensionKit.Modules.XmlProcessing.Config.ActionSettings
{
    [DataContract]
    public class AddElementSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// Starts as an empty list, so an instance built in code has no operations rather than a
        /// null collection.
        /// </summary>
        [DataMember(Order = 10, Name = "AddElement")]
        [JsonConfEditor(
            Label = "Add element",
            ChildName = "Add element",
            HelpText = "Adds specified Xml elements to the Xml file."
        )]
        public IEnumerable<AddElementActionConfig> AddElement { get; set; } = new List<AddElementActionConfig>();
    }
}
