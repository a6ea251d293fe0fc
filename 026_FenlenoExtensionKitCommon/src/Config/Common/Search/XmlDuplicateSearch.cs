using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Extensions;
using Fenleno.ExtensionKit.Common.Config.Xml;

namespace Fenleno.ExtensionKit.Common.Config.Common.Search
{
    /// <summary>
    /// Duplicate search whose filter conditions are taken from values in an XML file.
    /// </summary>
    [DataContract]
    public class XmlDuplicateSearch : Search
    {
        /// <summary>
        /// May be null when not configured, since no default list is assigned.
        /// </summary>
        [DataMember(Order = 2, Name = "FilterConditions")]
        [JsonConfEditor(Label = "Search conditions from Xml file", IsRequired = false, ChildName = "Filter condition", HelpText = "Duplicate search conditions from Xml file.")]
        public IEnumerable<StatusFieldProperty> FilterConditions { get; set; }
    }
}
