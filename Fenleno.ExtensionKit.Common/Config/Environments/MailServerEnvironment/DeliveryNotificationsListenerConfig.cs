/*
 * Holds IMAP listener settings for mail delivery notifications: server, port, transport security,
 * how to authenticate and how many past messages to process on connect. When
 * UseCredentialsFromSmtpServer is true the editor hides every credential field; otherwise AuthType
 * chooses between a password and Office 365 OAuth fields. Equals compares every setting, while the
 * hash combines only a subset.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Environments.MailServerEnvironment.Enums;

namespace Fenleno.ExtensionKit.Common.Config.Environments.MailServerEnvironment
{
    [DataContract]
    public class DeliveryNotificationsListenerConfig : IEquatable<DeliveryNotificationsListenerConfig>
    {
        [DataMember(Order = 2, Name = "Host")]
        [JsonConfEditor(ClearOnCopy = false, IsRequired = false, Label = "IMAP server")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.SystemAdmin, ViewBy = SecurityAttribute.UserLevel.VaultAdmin)]
        public string Host { get; set; }

        /// <summary>
        /// Defaults to 0 in the editor; the code here does not replace 0 with any standard IMAP
        /// port.
        /// </summary>
        [DataMember(Order = 3, Name = "Port")]
        [JsonConfIntegerEditor(ClearOnCopy = false, IsRequired = false, DefaultValue = 0, Label = "IMAP server port")]
        public int Port { get; set; }

        /// <summary>
        /// Defaults to true, so a new listener reuses the SMTP server's credentials and keeps the
        /// credential fields below hidden.
        /// </summary>
        [DataMember(Order = 5, Name = "UseCredentialsFromSmtpServer")]
        [JsonConfEditor(ClearOnCopy = false, IsRequired = false, DefaultValue = true, Label = "Use credentials from SMTP server")]
        public bool UseCredentialsFromSmtpServer { get; set; } = true;

        [DataMember(Order = 4, Name = "Security")]
        [JsonConfEditor(DefaultValue = Enums.Security.Auto, Label = "Transport security", IsRequired = false)]
        public Security Security { get; set; }

        /// <summary>
        /// Username shows whenever SMTP credentials are not reused, whatever the AuthType.
        /// </summary>
        [DataMember(Order = 7, Name = "Username")]
        [JsonConfEditor(ClearOnCopy = false, IsRequired = false, Label = "Username", Hidden = true, ShowWhen = ".parent._children{.key == 'UseCredentialsFromSmtpServer' && .value == false }")]
        public string Username { get; set; }

        /// <summary>
        /// Password shows only when SMTP credentials are not reused and AuthType is
        /// UserCredentials.
        /// </summary>
        [DataMember(Order = 8, Name = "Password")]
        [JsonConfEditor(ClearOnCopy = false, IsRequired = false, Label = "Password", Hidden = true, ShowWhen = ".parent{._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&._children{.key == 'AuthType' && .value == 'UserCredentials' }}")]
        [Security(IsPassword = true)]
        public string Password { get; set; }

        /// <summary>
        /// TenantId, ClientId and ClientSecret show only when SMTP credentials are not reused and
        /// AuthType is Office365OAuth.
        /// </summary>
        [DataMember(Order = 9, Name = "TenantId")]
        [JsonConfEditor(IsRequired = false, Label = "Tenant ID", Hidden = true, ShowWhen = ".parent{._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&._children{.key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string TenantId { get; set; }

        [DataMember(Order = 10, Name = "ClientId")]
        [JsonConfEditor(IsRequired = false, Label = "Application (client) ID", Hidden = true, ShowWhen = ".parent{._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&._children{.key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string ClientId { get; set; }

        [DataMember(Order = 11, Name = "ClientSecret")]
        [JsonConfEditor(IsRequired = false, Label = "Client Secret", Hidden = true, ShowWhen = ".parent{._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&._children{.key == 'AuthType' && .value == 'Office365OAuth' }}")]
        [Security(IsPassword = true)]
        public string ClientSecret { get; set; }

        /// <summary>
        /// The initializer matches the editor default, an Office 365 scope, so instances created in
        /// code carry it too.
        /// </summary>
        [DataMember(Order = 12, Name = "Scope")]
        [JsonConfEditor(IsRequired = false, Label = "Scope", DefaultValue = "https://outlook.office365.com/.default", Hidden = true, ShowWhen = ".parent{._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&._children{.key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string Scope { get; set; } = "https://outlook.office365.com/.default";

        /// <summary>
        /// Its editor default is UserCredentials, and it stays hidden with the other credential
        /// fields while SMTP credentials are reused.
        /// </summary>
        [DataMember(Order = 6, Name = "AuthType")]
        [JsonConfEditor(IsRequired = false, Label = "Authentication type", DefaultValue = AuthenticationType.UserCredentials, Hidden = true, ShowWhen = ".parent._children{.key == 'UseCredentialsFromSmtpServer' && .value == false }")]
        public AuthenticationType AuthType { get; set; }

        /// <summary>
        /// The editor rejects negative counts; 0 is the default.
        /// </summary>
        [DataMember(Order = 13, Name = "PastMessagedToCheckOnConnect")]
        [JsonConfIntegerEditor(IsRequired = false, DefaultValue = 0, Min = 0, Label = "Past messages to check on connect", HelpText = "Number of past messages to check and process on connect.")]
        public int PastMessagedToCheckOnConnect { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeliveryNotificationsListenerConfig);
        }

        /// <summary>
        /// Compares all twelve settings using ordinal, case-sensitive string equality; a null
        /// argument returns false, as does an object of another type passed through the object
        /// overload.
        /// </summary>
        public bool Equals(DeliveryNotificationsListenerConfig other)
        {
            return other != null &&
                Host == other.Host &&
                Port == other.Port &&
                UseCredentialsFromSmtpServer == other.UseCredentialsFromSmtpServer &&
                Username == other.Username &&
                Password == other.Password &&
                Security == other.Security &&
                ClientId == other.ClientId &&
                ClientSecret == other.ClientSecret &&
                TenantId == other.TenantId &&
                Scope == other.Scope &&
                AuthType == other.AuthType &&
                PastMessagedToCheckOnConnect == other.PastMessagedToCheckOnConnect;
        }

        /// <summary>
        /// Combines only Host, Port, UseCredentialsFromSmtpServer, Username, Password, Security and
        /// PastMessagedToCheckOnConnect. Equals checks all of these, so equal objects still get the
        /// same hash, and configs that differ only in OAuth settings or AuthType also share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1830362384;
            // Each step multiplies the running value and adds the next field's hash, relying on
            // unchecked integer wraparound; a null string adds 0, so a null Host leaves just the
            // multiplied seed.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Host);
            hashCode = hashCode * -1521134295 + Port.GetHashCode();
            hashCode = hashCode * -1521134295 + UseCredentialsFromSmtpServer.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Username);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Password);
            hashCode = hashCode * -1521134295 + Security.GetHashCode();
            hashCode = hashCode * -1521134295 + PastMessagedToCheckOnConnect.GetHashCode();
            return hashCode;
        }
    }
}
