/*
 * Holds an optional domain, user name and password for reaching a file share, with the password
 * flagged for masked editing, and turns them into a NetworkCredential when asked.
 */
using MFiles.VAF.Configuration;
using System.Net;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    public class FileShareAuthentication
    {
        [DataMember(Order = 0, Name = "Domain")]
        [JsonConfEditor(IsRequired = false, Label = "Domain")]
        public string Domain { get; set; }

        [DataMember(Order = 1, Name = "Username")]
        [JsonConfEditor(IsRequired = false, Label = "Username")]
        public string Username { get; set; }

        [DataMember(Order = 2, Name = "Password")]
        [JsonConfEditor(IsRequired = false, Label = "Password")]
        [Security(IsPassword = true)]
        public string Password { get; set; }

        public NetworkCredential ToNetworkCredential()
        {
            // A blank or whitespace user name gives null instead of a credential, so callers must
            // read null as no authentication.
            if(string.IsNullOrWhiteSpace(Username)) return null;

            return new NetworkCredential(Username, Password, Domain);
        }
    }
}
