/*
 * Holds the authentication settings for an HTTP connection as a data contract that the
 * configuration editor shows and serializes in the order authentication type, domain, username,
 * password. Every field is optional in the editor.
 */
namespace Fenleno.ExtensionKit.Common.Config.Http
{
    using MFiles.VAF.Configuration;
    using System.Runtime.Serialization;

    [DataContract]
    public class Credentials
    {
        /// <summary>
        /// The editor pre-selects Basic. This attribute does not set the value of an instance built
        /// in code.
        /// </summary>
        [DataMember(Order = 0, Name = nameof(AuthType))]
        [JsonConfEditor(IsRequired = false, Label = "Authentication type", DefaultValue = AuthenticationType.Basic)]
        public AuthenticationType AuthType { get; set; }

        [DataMember(Order = 1, Name = nameof(Domain))]
        [JsonConfEditor(IsRequired = false, Label = "Domain")]
        public string Domain { get; set; }

        [DataMember(Order = 2, Name = nameof(Username))]
        [JsonConfEditor(IsRequired = false, Label = "Username")]
        public string Username { get; set; }

        /// <summary>
        /// The Security attribute marks the password for password handling in the configuration
        /// editor.
        /// </summary>
        [Security(IsPassword = true)]
        [DataMember(Order = 3, Name = nameof(Password))]
        [JsonConfEditor(IsRequired = false, Label = "Password")]
        public string Password { get; set; }
    }
}
