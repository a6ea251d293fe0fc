/*
 * Configuration rule that pairs HTTP request settings with the target properties to fill from the
 * response, edited through the M-Files configuration editor, which labels each rule by its Name
 * member.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Config;
using Fenleno.ExtensionKit.VAF.Integrations.Http.Config;
using Fenleno.ExtensionKit.VAF.Integrations.Vault.Config;
using MFConf = MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.HttpIntegration.Config
{
    [DataContract]
    [MFiles.VAF.Configuration.JsonConfEditor(NameMember = "Name")]
    public class HttpIntegrationPropertyRule : ObjectRule
    {
        /// <summary>
        /// The high Order value places this member after any lower-ordered data members when the
        /// rule is serialized.
        /// </summary>
        [DataMember(Name = "HttpSettings", Order = 10001)]
        [MFConf.JsonConfEditor(
            Label = "HTTP settings",
            IsRequired = false,
            HelpText = "HTTP settings.")]
        public HttpSettings HttpSettings { get; set; }

        /// <summary>
        /// The stored key is "SetProperties", not the property name, so renaming the C# property
        /// keeps saved configurations readable but changing Name does not; a new rule starts with
        /// an empty list.
        /// </summary>
        [DataMember(Name = "SetProperties", Order = 10002)]
        [MFConf.JsonConfEditor(
                    Label = "Set properties",
                    HelpText = "Set properties from HTTP response."
        )]
        public IEnumerable<TargetProperty> ResultProperties { get; set; } = new List<TargetProperty>();
    }
}
