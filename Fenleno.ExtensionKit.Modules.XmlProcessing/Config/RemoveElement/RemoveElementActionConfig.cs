/*
 * Describes one element removal: a placeholder XPath whose matches are the targets, readable raw
 * via XPathExpression or for a specific object via GetXPathExpression; RemoveElementSettingsConfig
 * holds a list of these.
 */
#region Namespace imports

    using System.Runtime.Serialization;
	using MFiles.VAF;
	using MFiles.VAF.Common;
	using MFiles.VAF.Configuration;
	using System.Xml;
	using System.Xml.XPath;

	using MFilesAPI;
    using Fenleno.ExtensionKit.Common.Extensions;
    using Fenleno.ExtensionKit.Common.Placeholders;

#endregion

namespace Fenleno.ExtensionKit.Modules.XmlProcessing.Config.RemoveElement
{
    /// <summary>
    /// Each list entry is labelled in the editor by its Name.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class RemoveElementActionConfig
    {
        [DataMember(Order = 0, Name = "Name")]
        [TextEditor( 
            IsRequired = false,
            HelpText = "Unique M-Files value configuration name."
        )]
        public string Name { get; set; }

        [DataMember(Order = 1, Name = "XPath")]
        [JsonConfEditor(
            Label = "Xml element XPath expression",
            IsRequired = false,
            HelpText = "XPath expression used to select one or more Xml elements in the document. \nAll matched elements will be removed when this action is executed.")]
        public EkPlaceholderText XPath {get;set;}

        /// <summary>
        /// Not serialized; recomputed from XPath on every read with no object context.
        /// </summary>
        [IgnoreDataMember]
        public string XPathExpression => XPath.ToRawText();
        /// <summary>
        /// Passes the processed object to ExpandTextSafe.
        /// </summary>
        public string GetXPathExpression(ObjVerEx obj) => XPath.ExpandTextSafe(obj);
    }
}
