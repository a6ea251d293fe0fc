/*
 * Configures a duplicate search whose filter conditions come from fields of an HTTP response, each
 * given as a StatusFieldProperty. Every other aspect of the search comes from the Search base
 * class.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Extensions;
using Fenleno.ExtensionKit.Common.Config.Http;

namespace Fenleno.ExtensionKit.Common.Config.Common.Search
{
    [DataContract]
    public class HttpDuplicateSearch : Search
    {
        [DataMember(Order = 2, Name = "FilterConditions")]
        [JsonConfEditor(Label = "Search conditions from HTTP response", IsRequired = false, ChildName = "Filter condition", HelpText = "Duplicate search conditions from HTTP response.")]
        public IEnumerable<StatusFieldProperty> FilterConditions { get; set; }
    }
}
