/*
 * Adds group-wide request credentials and a hidden identifier to the generic rule group of HTTP
 * rules. According to the help text, a change to the credentials takes effect only after a vault
 * restart.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Http;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Config
{
    [DataContract]
    public class HttpIntegrationRuleGroup : RuleGroup<HttpIntegrationRule>
    {
        [DataMember(Order = 10, Name = "Credentials")]
        [JsonConfEditor(IsRequired = false, Label = "Credentials", HelpText = "Credentials to send with request.\nRequires vault restart for changes to take effect.")]
        public ServiceCredentials Credentials
        {
            get => credentials;
            set => credentials = value;
        }

        /// <summary>
        /// EmitDefaultValue = false drops a null identifier from serialized output, and the hidden
        /// guid editor marks the value as required.
        /// </summary>
        [DataMember(
            Name = "arrayElementGuid",
            EmitDefaultValue = false,
            Order = 10999
        )]
        [JsonConfEditor(TypeEditor = "guid", Hidden = true, IsRequired = true,
            ClearOnCopy = true
        )]
        public string ArrayElementGuid
        {
            get => arrayElementGuid;
            set => arrayElementGuid = value;
        }

        private ServiceCredentials credentials;

        /// <summary>
        /// Each newly constructed group gets a fresh random GUID string, so two groups created
        /// separately never start with the same identifier.
        /// </summary>
        private string arrayElementGuid = Guid.NewGuid().ToString();
    }
}
