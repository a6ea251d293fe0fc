/*
 * Describes the IMAP connection that listens for delivery notifications, as a data contract whose
 * JsonConf attributes drive the M-Files VAF configuration editor. Members are serialized in order
 * 2 to 13 under nameof keys, so renaming a property changes its stored key. ShowWhen expressions
 * hide the credential fields unless UseCredentialsFromSmtpServer is false, then split them by
 * AuthType into a password group and an OAuth group. MailServerConfig holds this object as its
 * listener and compares and hashes it through the Equals and GetHashCode overrides at the end.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Email.MailServers;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    /// <summary>
    /// Imap mailserver configuration class
    /// </summary>
    [DataContract]
    public class DeliveryNotificationsListenerConfig : IEquatable<DeliveryNotificationsListenerConfig>
    {
        /// <summary>
        /// No initializer, so Host stays null until set or deserialized; Equals treats null and an
        /// empty string as different values, while the hash maps null to 0.
        /// </summary>
        private string _host;

        /// <summary>
        /// Gets or sets host
        /// </summary>
        [DataMember(Order = 2, Name = nameof(Host))]
        [JsonConfEditor(
            ClearOnCopy = false,
            IsRequired = false,
            Label = "IMAP server")]
        public string Host
        {
            get => _host;
            set => _host = value;
        }

        /// <summary>
        /// Defaults to 0 in both the field and the editor.
        /// </summary>
        private int _port;

        /// <summary>
        /// Gets or sets port
        /// </summary>
        [DataMember(Order = 3, Name = nameof(Port))]
        [JsonConfIntegerEditor(
            ClearOnCopy = false,
            IsRequired = false,
            DefaultValue = 0,
            Label = "IMAP server port")]
        public int Port
        {
            get => _port;
            set => _port = value;
        }

        /// <summary>
        /// Without an initializer, a directly constructed instance holds the enum's zero value;
        /// Security.Auto is only the default the editor offers.
        /// </summary>
        private Security _security;

        /// <summary>
        /// Gets or sets security
        /// </summary>
        [DataMember(Order = 4, Name = nameof(Security))]
        [JsonConfEditor(DefaultValue = Security.Auto, Label = "Transport security", IsRequired = false)]
        public Security Security
        {
            get => _security;
            set => _security = value;
        }

        /// <summary>
        /// Starts true, matching the editor default. While true the editor hides AuthType,
        /// Username, Password and the OAuth fields, yet values already stored in them are kept and
        /// still compared by Equals.
        /// </summary>
        private bool _useCredentialsFromSmtpServer = true;

        /// <summary>
        /// Gets or sets whether to use SMTP server credentials for IMAP server.
        /// </summary>
        [DataMember(Order = 5, Name = nameof(UseCredentialsFromSmtpServer))]
        [JsonConfEditor(
            ClearOnCopy = false,
            IsRequired = false,
            DefaultValue = true,
            Label = "Use credentials from SMTP server")]
        public bool UseCredentialsFromSmtpServer
        {
            get => _useCredentialsFromSmtpServer;
            set => _useCredentialsFromSmtpServer = value;
        }

        /// <summary>
        /// Selects which credential group the editor reveals once UseCredentialsFromSmtpServer is
        /// false: ShowWhen matches the text 'UserCredentials' to show Password, and
        /// 'Office365OAuth' to show TenantId, ClientId, ClientSecret and Scope. Username depends
        /// only on UseCredentialsFromSmtpServer, so it appears for both types.
        /// </summary>
        private AuthenticationType _authType;

        /// <summary>
        /// Gets or sets authentication type
        /// </summary>
        [DataMember(Order = 6, Name = nameof(AuthType))]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Authentication type",
            DefaultValue = AuthenticationType.UserCredentials,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'UseCredentialsFromSmtpServer' && .value == false }")]
        public AuthenticationType AuthType
        {
            get => _authType;
            set => _authType = value;
        }

        private string _username;

        /// <summary>
        /// Gets or sets username
        /// </summary>
        [DataMember(Order = 7, Name = nameof(Username))]
        [JsonConfEditor(
            ClearOnCopy = false,
            IsRequired = false,
            Label = "Username",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'UseCredentialsFromSmtpServer' && .value == false }")]
        public string Username
        {
            get => _username;
            set => _username = value;
        }

        /// <summary>
        /// Marked with IsPassword for the configuration framework and shown only for
        /// UserCredentials; Equals compares it, so changing only the password makes two
        /// configurations unequal.
        /// </summary>
        private string _password;

        /// <summary>
        /// Gets or sets password
        /// </summary>
        [DataMember(Order = 8, Name = nameof(Password)), Security(IsPassword = true)]
        [JsonConfEditor(
            ClearOnCopy = false,
            IsRequired = false,
            Label = "Password",
            Hidden = true,
            ShowWhen = ".parent{" +
            "._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&" +
            "._children{.key == 'AuthType' && .value == 'UserCredentials' }}")]
        public string Password
        {
            get => _password;
            set => _password = value;
        }

        /// <summary>
        /// TenantId, ClientId, ClientSecret and Scope form the Office365OAuth group and share one
        /// ShowWhen expression; none of them feeds GetHashCode.
        /// </summary>
        private string _tenantId;

        /// <summary>
        /// Gets or sets TenantID
        /// </summary>
        [DataMember(Order = 9, Name = nameof(TenantId))]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Tenant ID",
            Hidden = true,
            ShowWhen = ".parent{" +
            "._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&" +
            "._children{.key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string TenantId
        {
            get => _tenantId;
            set => _tenantId = value;
        }

        private string _clientId;

        /// <summary>
        /// Gets or sets client application id
        /// </summary>
        [DataMember(Order = 10, Name = nameof(ClientId))]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Application (client) ID",
            Hidden = true,
            ShowWhen = ".parent{" +
            "._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&" +
            "._children{.key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string ClientId
        {
            get => _clientId;
            set => _clientId = value;
        }

        private string _clientSecret;

        /// <summary>
        /// Gets or sets client secret
        /// </summary>
        [DataMember(Order = 11, Name = nameof(ClientSecret))]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Client Secret",
            Hidden = true,
            ShowWhen = ".parent{" +
            "._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&" +
            "._children{.key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string ClientSecret
        {
            get => _clientSecret;
            set => _clientSecret = value;
        }

        /// <summary>
        /// Initializer and editor default hold the same scope string, so a constructed instance and
        /// a freshly edited one agree.
        /// </summary>
        private string _scope = "https://outlook.office365.com/.default";

        /// <summary>
        /// Gets or sets scopes
        /// </summary>
        [DataMember(Order = 12, Name = nameof(Scope))]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Scope",
            DefaultValue = "https://outlook.office365.com/.default",
            Hidden = true,
            ShowWhen = ".parent{" +
            "._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&" +
            "._children{.key == 'AuthType' && .value == 'Office365OAuth' }}")]
        public string Scope
        {
            get => _scope;
            set => _scope = value;
        }

        /// <summary>
        /// The editor limits it to 0 or more and defaults to 0; the field also starts at 0.
        /// </summary>
        private int _pastMessagedToCheckOnConnect;

        /// <summary>
        /// Gets or sets how many past messages to check and process on connect
        /// </summary>
        [DataMember(Order = 13, Name = nameof(PastMessagedToCheckOnConnect))]
        [JsonConfIntegerEditor(
            IsRequired = false,
            DefaultValue = 0,
            Min = 0,
            Label = "Past messages to check on connect",
            HelpText = "Number of past messages to check and process on connect.")]
        public int PastMessagedToCheckOnConnect
        {
            get => _pastMessagedToCheckOnConnect;
            set => _pastMessagedToCheckOnConnect = value;
        }

        /// <summary>
        /// Determines whether the specified object is equal to this instance
        /// </summary>
        /// <param name="obj">Object to compare</param>
        /// <returns>True if objects are equal; false otherwise</returns>
        public override bool Equals(object obj)
        {
            // The as cast yields null for null or any other type, and the typed overload returns
            // false for null, so such comparisons never throw.
            return Equals(obj as DeliveryNotificationsListenerConfig);
        }

        /// <summary>
        /// Determines whether the specified <see cref="DeliveryNotificationsListenerConfig"/> is equal to this instance
        /// </summary>
        /// <param name="other"><see cref="DeliveryNotificationsListenerConfig"/> to compare</param>
        /// <returns>True if objects are equal; false otherwise</returns>
        public bool Equals(DeliveryNotificationsListenerConfig other)
        {
            // Compares all twelve settings with ==, which for strings is ordinal and
            // case-sensitive, so hosts differing only in letter case are unequal. Two instances
            // that differ only in ClientSecret return false here.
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
        /// Calculates hash code for this instance
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Combines a fixed seed and multiplier over seven of the twelve compared settings,
            // leaving out AuthType, TenantId, ClientId, ClientSecret and Scope. Equal instances
            // still hash alike because every hashed field is also compared, but instances
            // differing only in those five fields collide. Products wrap on overflow in the
            // default unchecked context.
            int hashCode = -1830362384;
            // EqualityComparer<string>.Default gives 0 for a null string instead of throwing, so
            // an unset Host, Username or Password is accepted.
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Host);
            hashCode = (hashCode * -1521134295) + Port.GetHashCode();
            hashCode = (hashCode * -1521134295) + UseCredentialsFromSmtpServer.GetHashCode();
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Username);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Password);
            hashCode = (hashCode * -1521134295) + Security.GetHashCode();
            hashCode = (hashCode * -1521134295) + PastMessagedToCheckOnConnect.GetHashCode();
            return hashCode;
        }
    }
}
