/*
 * Holds outgoing SMTP server settings as a data contract whose members have fixed serialized names
 * and order, and carries attributes for the configuration editor. AuthType drives what the editor
 * shows: Password and LocalDomain are hidden for Office365OAuth, while TenantId, ClientId,
 * ClientSecret and Scope are shown only then. Equality compares every setting by value, and the
 * hash mixes a subset of those same settings, so equal instances always hash alike.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Email.MailServers;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    [DataContract]
    public class OutgoingMailServerConfig : IEquatable<OutgoingMailServerConfig>
    {
        [DataMember(Order = 0, Name = "AuthType")]
        [JsonConfEditor(IsRequired =false, Label ="Authentication type", DefaultValue = AuthenticationType.UserCredentials)]
        public AuthenticationType AuthType { get; set; }

        /// <summary>
        /// Only a system administrator may change the host, while a vault administrator may view
        /// it.
        /// </summary>
        [Security(ChangeBy = SecurityAttribute.UserLevel.SystemAdmin, ViewBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [DataMember(Order = 1, Name = "Host")]
        [JsonConfEditor(IsRequired =false, Label ="SMTP server")]
        public string Host { get; set; }

        /// <summary>
        /// No editor default is given, unlike AuthType and Security.
        /// </summary>
        [DataMember(Order = 2, Name = "Port")]
        [JsonConfIntegerEditor(IsRequired =false, Label ="SMTP server port")]
        public int Port { get; set; }

        /// <summary>
        /// The default is qualified with MailServers so that it names the enum, which shares its
        /// name with this property and with the Security attribute.
        /// </summary>
        [DataMember(Order = 3, Name = "Security")]
        [JsonConfEditor(DefaultValue = MailServers.Security.Auto, Label = "Transport security", IsRequired = false)]
        public Security Security { get; set; }

        [DataMember(Order = 4, Name = "Username")]
        [JsonConfEditor(IsRequired =false, Label ="Username")]
        public string Username { get; set; }

        /// <summary>
        /// Marked as a password, and hidden whenever the sibling AuthType key holds Office365OAuth,
        /// because OAuth uses ClientSecret instead.
        /// </summary>
        [Security(IsPassword = true)]
        [DataMember(Order = 5, Name = "Password")]
        [JsonConfEditor(IsRequired =false, Label ="Password", Hidden = false,
            HideWhen = ".parent{ ._children{ .key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string Password { get; set; }

        /// <summary>
        /// Uses the same HideWhen condition as Password, so it appears only for user-credential
        /// authentication.
        /// </summary>
        [DataMember(Order = 6, Name = "LocalDomain")]
        [JsonConfEditor(IsRequired =false, Label ="Local domain", Hidden = false,
            HideWhen = ".parent{ ._children{ .key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string LocalDomain { get; set; }

        [DataMember(Order = 7, Name = "From")]
        [JsonConfEditor(IsRequired =false, Label ="Sender's e-mail address")]
        public string From { get; set; }

        /// <summary>
        /// Hidden by default and shown only when the sibling AuthType is Office365OAuth; ClientId,
        /// ClientSecret and Scope below follow the same rule.
        /// </summary>
        [DataMember(Order = 8, Name = "TenantId")]
        [JsonConfEditor(IsRequired = false, Label = "Tenant ID", Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string TenantId { get; set; }

        [DataMember(Order = 9, Name = "ClientId")]
        [JsonConfEditor(IsRequired = false, Label = "Application (client) ID", Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string ClientId { get; set; }

        /// <summary>
        /// Marked as a password like Password, so the editor treats it as a secret.
        /// </summary>
        [Security(IsPassword = true)]
        [DataMember(Order = 10, Name = "ClientSecret")]
        [JsonConfEditor(IsRequired = false, Label = "Client Secret", Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string ClientSecret { get; set; }

        /// <summary>
        /// The initializer repeats the editor default, so an instance built in code also starts
        /// with this scope.
        /// </summary>
        [DataMember(Order = 11, Name = "Scope")]
        [JsonConfEditor(IsRequired = false, Label = "Scope", DefaultValue = "https://outlook.office365.com/.default", Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string Scope { get; set; } = "https://outlook.office365.com/.default";

        /// <summary>
        /// A null or a non-config object becomes null through the as cast and so compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as OutgoingMailServerConfig);
        }

        /// <summary>
        /// All thirteen settings must match; string == is ordinal and treats two nulls as equal.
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
        /// Only Host, Port, Username, Password, LocalDomain, Security and From are mixed in, all of
        /// them also checked by Equals, so configs differing only in AuthType or the OAuth fields
        /// share a hash but still compare unequal.
        /// </summary>
        public override int GetHashCode()
        {
            // Relies on unchecked arithmetic, the C# default, so the multiply-and-add steps wrap
            // on overflow instead of throwing.
            int hashCode = -1830362384;
            // EqualityComparer<string>.Default yields 0 for a null string, so unset fields do not
            // throw.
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
