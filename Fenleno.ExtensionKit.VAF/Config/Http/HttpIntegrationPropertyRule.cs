using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.Http
{
    /// <summary>
    /// Basic HTTP Client
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class HttpIntegrationPropertyRule : TriggerBasedRule
    {
        /// <summary>
        /// HTTP settings
        /// </summary>
        [DataMember(Name = nameof(HttpSettings), Order = 10001)]
        [JsonConfEditor(Label = "HTTP settings", IsRequired = false, HelpText = "HTTP settings.")]
        public HttpSettings HttpSettings { get; set; }

        /// <summary>
        /// Result properties
        /// </summary>
        /// <remarks>Properties to set.</remarks>
        [DataMember(Name = "SetProperties", Order = 10002)]
        [JsonConfEditor(Label = "Set properties", HelpText = "Set properties from HTTP response.")]
        public IEnumerable<TargetProperty> ResultProperties { get; set; } = new List<TargetProperty>();
    }
}
