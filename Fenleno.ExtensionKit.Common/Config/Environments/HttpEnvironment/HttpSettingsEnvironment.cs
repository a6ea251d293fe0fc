/*
 * Groups the HTTP settings of one environment: a list of credential entries and a list of
 * alias-to-base-URL entries. Each list appears in the configuration editor with its own label and
 * child name. Both are optional, so either may be null after deserialization.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.ConfigurationStorage;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.ConfigurationMapper.Attributes.Editors;
using Fenleno.ExtensionKit.Common.Config.Environments.HttpBaseUrls;

namespace Fenleno.ExtensionKit.Common.Config.Environments.HttpEnvironment
{
    [DataContract]
    public class HttpSettingsEnvironment
    {
        [DataMember(Order = 0, Name = "Credentials")]
        [JsonConfEditor(
            Label = "HTTP credentials",
            IsRequired = false,
            ChildName = "Credentials"
        )]
        public List<HttpCredentialsEnvironment.CredentialsEnvironment> Credentials { get; set; }


        [DataMember(Order = 1, Name = "BaseUrls")]
        [JsonConfEditor(
            Label = "HTTP base URLs",
            IsRequired = false,
            ChildName = "HTTP base URL"
        )]
        public List<HttpBaseUrlEnvironment> BaseUrls { get; set; }
    }
}
