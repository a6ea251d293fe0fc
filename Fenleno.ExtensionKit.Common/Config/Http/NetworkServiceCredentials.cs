/*
 * Holds a domain, username and password for a network service and turns them into a System.Net
 * NetworkCredential when a username is set.
 */
using System.Net;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Http
{
    [DataContract]
    public class NetworkServiceCredentials
    {
        private string _serviceDomain = "";
        private string _serviceUsername = "";
        private string _servicePassword = "";

        [DataMember(Order = 1, Name = "Domain")]
        [JsonConfEditor(IsRequired = false, DefaultValue = "", Label = "Domain")]
        public string ServiceDomain
        {
            get { return _serviceDomain; }
            set { _serviceDomain = value; }
        }

        [DataMember(Order = 1, Name = "Username")]
        [JsonConfEditor(IsRequired = false, DefaultValue = "", Label = "Username")]
        public string ServiceUsername
        {
            get { return _serviceUsername; }
            set { _serviceUsername = value; }
        }

        /// <summary>
        /// Marked as a password for the configuration editor, like the password in the basic
        /// credentials.
        /// </summary>
        [Security(IsPassword = true)]
        [DataMember(Order = 2, Name = "Password")]
        [JsonConfEditor(IsRequired = false, DefaultValue = "", Label = "Password")]
        public string ServicePassword
        {
            get { return _servicePassword; }
            set { _servicePassword = value; }
        }

        public NetworkCredential ToNetworkCredential()
        {
            // A null, empty or whitespace username yields null rather than a credential. Otherwise
            // the password and domain are passed as stored, so a username of "svc" with an empty
            // domain gives a credential whose domain is empty.
            if (!string.IsNullOrWhiteSpace(ServiceUsername))
            {
                return new NetworkCredential(ServiceUsername, ServicePassword, ServiceDomain);
            }

            return null;
        }
    }
}
