/*
 * Names a set of service credentials with an alias; both members are required in the configuration
 * editor and serialize with the alias first, then the credentials.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Http;

namespace Fenleno.ExtensionKit.Common.Config.Environments.HttpCredentialsEnvironment
{

    [DataContract]
    public class CredentialsEnvironment
    {
        [DataMember(Order = 0)]
        [JsonConfEditor(Label = "Alias", IsRequired = true)]
        public string Alias { get; set; }

        [DataMember(Order = 1)]
        [JsonConfEditor(Label = "Credentials", IsRequired = true, HelpText = "Credentials to send with request.\nRequires vault restart for changes to take effect.\n")]
        public ServiceCredentials Credentials { get; set; }
    }

}
