/*
 * Describes one element insertion: an XPath locating target elements, a placement relative to
 * them, and the Xml text to insert with its variables. The XPath is placeholder text, so it is
 * read either raw through XPathExpression or for a given object through GetXPathExpression;
 * XmlBody, by contrast, is a plain string.
 */
#region Namespace imports

	using System.Collections.Generic;
    using System.Runtime.Serialization;
	using MFiles.VAF;
	using MFiles.VAF.Common;
	using MFiles.VAF.Configuration;
	using System.Xml;
	using System.Xml.XPath;

	using MFilesAPI;
    using Fenleno.ExtensionKit.Common.Placeholders;
    using Fenleno.ExtensionKit.Modules.XmlProcessing.Enums;
    using Fenleno.ExtensionKit.Common.Config.Http.Variables;
    using Fenleno.ExtensionKit.Common.Extensions;

#endregion

namespace Fenleno.ExtensionKit.Modules.XmlProcessing.Config.AddElement
{
    /// <summary>
    /// NameMember makes the configuration editor label each list entry with its Name value.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class AddElementActionConfig
    {
        [DataMember(Order = 0, Name = "Name")]
        [TextEditor( 
            IsRequired = false,
            HelpText = "Unique M-Files value configuration name."
        )]
        public string Name { get; set; }

        /// <summary>
        /// No initializer is set, so an instance created in code starts at the first enum member,
        /// AddAfterElement, which matches the editor's DefaultValue.
        /// </summary>
        [DataMember(Order = 1, Name = "Placement")]
        [JsonConfEditor(
            IsRequired = true,
            Label = "Placement",
            DefaultValue = XmlElementPlacement.AddAfterElement,
            HelpText = "Where to insert the new element in the target Xml file. \nAddAfterElement - New element will be added after the specified element. \nAddBeforeElement - New element will be added before the specified element. \nAddAsChildElement - New element will be added as a child element of the specified element."
        )]
        public XmlElementPlacement Placement { get; set; }

        [DataMember(Order = 2, Name = "XPath")]
        [JsonConfEditor(
            Label = "Relative Xml element XPath",
            IsRequired = false,
            HelpText = "XPath expression that identifies one or more target XML elements in the document.  \nThe new element will be inserted relative to these targets — either as a child, before, or after the matched elements."
        )]
        public EkPlaceholderText XPath {get;set;}

        /// <summary>
        /// Excluded from serialization; computed from XPath on each read through ToRawText, with no
        /// object to expand against.
        /// </summary>
        [IgnoreDataMember]
        public string XPathExpression => XPath.ToRawText();

        /// <summary>
        /// Use this form when the expression depends on the object being processed, since the
        /// object is passed to ExpandTextSafe together with the placeholder text.
        /// </summary>
        public string GetXPathExpression(ObjVerEx obj) => XPath.ExpandTextSafe(obj);


        [DataMember(Order = 4, Name = "XmlBody")]
        [MultilineTextEditor(
			Label = "Xml element",
            IsRequired = true,
            HelpText = "Define the Xml body of the new element, which will be iserted in the specified Xml file. "
        )]
		public string XmlBody {get;set;}


        /// <summary>
        /// Has no initializer, so an instance created in code holds null here rather than an empty
        /// list.
        /// </summary>
        [DataMember(Order = 5, Name = "XmlBodyVariables")]
        [JsonConfEditor(
            Label = "Xml element variables",
            IsRequired = false,
            ChildName = "Variable",
            HelpText = "Variables used in the Xml element body. \nVariables are prefixed with @ sign when used in the Xml element body. Eq. to use variable named var, write @var.")]
        public IEnumerable<XmlHttpBodyVariable> XmlBodyVariables {get;set;}
    }
}
