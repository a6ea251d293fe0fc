/*
 * Holds a username and password for basic service authentication as a configuration section. Both
 * values are plain strings that start out empty, and the editor marks each one as optional.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Http
{
    [DataContract]
    public class BasicServiceCredentials
    {
        private string _serviceUsername = "";
        private string _servicePassword = "";

        [DataMember(Order = 1, Name = "Username")]
        [JsonConfEditor(IsRequired = false, DefaultValue = "", Label = "Username")]
        public string ServiceUsername
        {
            get { return _serviceUsername; }
            set { _serviceUsername = value; }
        }

        /// <summary>
        /// The Security attribute marks this value as a password for the configuration editor.
        /// </summary>
        [Security(IsPassword = true)]
        [DataMember(Order = 2, Name = "Password")]
        [JsonConfEditor(IsRequired = false, DefaultValue = "", Label = "Password")]
        public string ServicePassword
        {
            get { return _servicePassword; }
            set { _servicePassword = value; }
        }
    }
}
