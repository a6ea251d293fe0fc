/*
 * Holds SMTP settings for sending mail: server, port, transport security, sender address, and
 * either user credentials or Office 365 OAuth client settings. AuthType decides which credential
 * fields the editor shows. Equals compares every setting and the hash combines a subset, so
 * instances compare by value.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Environments.MailServerEnvironment;
using Fenleno.ExtensionKit.Common.Config.Environments.MailServerEnvironment.Enums;

namespace Fenleno.ExtensionKit.Common.Config.Environments.MailServerEnvironment
{
    [DataContract]
    public class OutgoingMailServerConfig : IEquatable<OutgoingMailServerConfig>
    {
        /// <summary>
        /// Defaults to UserCredentials in the editor; choosing Office365OAuth hides Password and
        /// LocalDomain and shows the tenant, client and scope fields.
        /// </summary>
        [DataMember(Order = 1, Name = "AuthType")]
        [JsonConfEditor(IsRequired = false, Label = "Authentication type", DefaultValue = Enums.AuthenticationType.UserCredentials)]
        public AuthenticationType AuthType { get; set; }

        /// <summary>
        /// Only system administrators may change the host, while vault administrators may view it.
        /// </summary>
        [DataMember(Order = 2, Name = "Host")]
        [JsonConfEditor(IsRequired = false, Label = "SMTP server")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.SystemAdmin, ViewBy = SecurityAttribute.UserLevel.VaultAdmin)]
        public string Host { get; set; }

        /// <summary>
        /// No default is declared, so an unset port stays 0.
        /// </summary>
        [DataMember(Order = 3, Name = "Port")]
        [JsonConfIntegerEditor(IsRequired = false, Label = "SMTP server port")]
        public int Port { get; set; }

        [DataMember(Order = 4, Name = "Security")]
        [JsonConfEditor(DefaultValue = Enums.Security.Auto, Label = "Transport security", IsRequired = false)]
        public Security Security { get; set; }

        /// <summary>
        /// Username stays visible for both authentication types.
        /// </summary>
        [DataMember(Order = 5, Name = "Username")]
        [JsonConfEditor(IsRequired = false, Label = "Username")]
        public string Username { get; set; }

        [DataMember(Order = 6, Name = "Password")]
        [JsonConfEditor(IsRequired = false, Label = "Password", Hidden = false, HideWhen = ".parent{ ._children{ .key == 'AuthType' && .value == 'Office365OAuth' }}")]
        [Security(IsPassword = true)]
        public string Password { get; set; }

        [DataMember(Order = 7, Name = "LocalDomain")]
        [JsonConfEditor(IsRequired = false, Label = "Local domain", Hidden = false, HideWhen = ".parent{ ._children{ .key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string LocalDomain { get; set; }

        [DataMember(Order = 8, Name = "From")]
        [JsonConfEditor(IsRequired = false, Label = "Sender's e-mail address")]
        public string From { get; set; }

        /// <summary>
        /// TenantId, ClientId, ClientSecret and Scope show only while AuthType is Office365OAuth.
        /// </summary>
        [DataMember(Order = 9, Name = "TenantId")]
        [JsonConfEditor(IsRequired = false, Label = "Tenant ID", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string TenantId { get; set; }

        [DataMember(Order = 10, Name = "ClientId")]
        [JsonConfEditor(IsRequired = false, Label = "Application (client) ID", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string ClientId { get; set; }

        [DataMember(Order = 11, Name = "ClientSecret")]
        [JsonConfEditor(IsRequired = false, Label = "Client Secret", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'AuthType' && .value == 'Office365OAuth' }}")]
        [Security(IsPassword = true)]
        public string ClientSecret { get; set; }

        /// <summary>
        /// The initializer matches the editor default, so instances created in code carry the
        /// Office 365 scope as well.
        /// </summary>
        [DataMember(Order = 12, Name = "Scope")]
        [JsonConfEditor(IsRequired = false, Label = "Scope", DefaultValue = "https://outlook.office365.com/.default", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string Scope { get; set; } = "https://outlook.office365.com/.default";

        public override bool Equals(object obj)
        {
            return Equals(obj as OutgoingMailServerConfig);
        }

        /// <summary>
        /// Compares all twelve settings using ordinal, case-sensitive string equality; null returns
        /// false, as does an object of another type passed through the object overload. A subclass
        /// instance compared here is judged on these fields only.
        /// </summary>
        public bool Equals(OutgoingMailServerConfig other)
        {
            return other != null &&
                   Host == other.Host &&
                   Port == other.Port &&
                   Username == other.Username &&
                   Password == other.Password &&
                   LocalDomain == other.LocalDomain &&
                   Security == other.Security &&
                   From == other.From &&
                   ClientId == other.ClientId &&
                   ClientSecret == other.ClientSecret &&
                   TenantId == other.TenantId &&
                   Scope == other.Scope &&
                   AuthType == other.AuthType;
        }

        /// <summary>
        /// Combines only Host, Port, Username, Password, LocalDomain, Security and From. Equal
        /// objects agree on all of these, so they still get the same hash, while configurations
        /// that differ only in OAuth fields or AuthType share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1830362384;
            // Each step multiplies by a fixed constant and adds the next field's hash, with
            // unchecked wraparound; a null string adds 0.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Host);
            hashCode = hashCode * -1521134295 + Port.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Username);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Password);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LocalDomain);
            hashCode = hashCode * -1521134295 + Security.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(From);
            return hashCode;
        }
    }
}
