/*
 * Holds an optional domain, username and password for a disk destination, exposed as unrequired
 * fields in the M-Files configuration editor, with the password flagged as a password field
 * through the Security attribute.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.Destination.Disk
{
    /// <summary>
    /// Data contract serialization includes only the members marked DataMember, writes them under
    /// their stated names, and orders them by the Order values 0, 1 and 2.
    /// </summary>
    [DataContract]
    public class Authentication
    {
        /// <summary>
        /// Domain
        /// </summary>
        [DataMember(
            Order = 0,
            Name = "Domain")]
        [MFiles.VAF.Configuration.JsonConfEditor(
            IsRequired = false,
            Label = "Domain")]
        public string Domain { get; set; }

        /// <summary>
        /// Username
        /// </summary>
        [DataMember(
            Order = 1,
            Name = "Username")]
        [MFiles.VAF.Configuration.JsonConfEditor(
            IsRequired = false,
            Label = "Username")]
        public string Username { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        [MFiles.VAF.Configuration.Security(
            IsPassword = true)]
        [DataMember(
            Order = 2,
            Name = "Password")]
        [MFiles.VAF.Configuration.JsonConfEditor(
            IsRequired = false,
            Label = "Password")]
        public string Password { get; set; }
    }
}
