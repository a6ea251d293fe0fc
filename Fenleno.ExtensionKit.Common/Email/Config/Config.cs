/*
 * Data-contract configuration types for e-mail: an IMAP listener for delivery notifications with
 * its own connection settings and value equality, and a message model with recipients, subject,
 * bodies and attachments that EmailNotification extends with the source of placeholder values.
 * ShowWhen expressions tie fields together: credential fields appear only when SMTP credentials
 * are not reused, OAuth fields only for Office365OAuth, and the search and reference fields only
 * for the matching ValueFrom choice. DataMember names are the stored keys, so several properties
 * serialize under names that differ from the property name.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Authentication;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.Email;
using Fenleno.ExtensionKit.Common.Config.Email.EmailAddress;
using Fenleno.ExtensionKit.Common.Config.Environments.MailServerEnvironment.Enums;
using Fenleno.ExtensionKit.Common.Placeholders;

#pragma warning disable 1591

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    /// <summary>
    /// Implements IEquatable so two listener settings can be compared by value, field by field,
    /// rather than by reference.
    /// </summary>
    [DataContract]
    public class DeliveryNotificationsListenerConfig : IEquatable<DeliveryNotificationsListenerConfig>
    {
        /// <summary>
        /// The Security attribute lets vault admins view the host but reserves changes to system
        /// admins.
        /// </summary>
        [JsonConfEditor(ClearOnCopy = false, IsRequired = false,
            Label = "IMAP server")]
        [Security(ViewBy = SecurityAttribute.UserLevel.VaultAdmin, ChangeBy = SecurityAttribute.UserLevel.SystemAdmin)]
        [DataMember(Name = "Host", Order = 2)]
        public string Host { get; set; }

        /// <summary>
        /// Defaults to 0 in the editor; the value is stored as entered, and nothing in this class
        /// maps 0 to a real port.
        /// </summary>
        [JsonConfIntegerEditor(ClearOnCopy = false, IsRequired = false,
            DefaultValue = 0, Label = "IMAP server port")]
        [DataMember(Name = "Port", Order = 3)]
        public int Port { get; set; }

        /// <summary>
        /// Defaults to true, so the fields below that carry this ShowWhen condition stay hidden
        /// until it is switched off.
        /// </summary>
        [JsonConfEditor(ClearOnCopy = false, IsRequired = false,
            DefaultValue = true, Label = "Use credentials from SMTP server")]
        [DataMember(Name = "UseCredentialsFromSmtpServer", Order = 5)]
        public bool UseCredentialsFromSmtpServer { get; set; } = true;

        /// <summary>
        /// The enum is fully qualified because the name Security also refers to SecurityAttribute
        /// and to this property, which shares its type's name.
        /// </summary>
        [JsonConfEditor(DefaultValue = global::Fenleno.ExtensionKit.Common.Config.Environments.MailServerEnvironment.Enums.Security.Auto,
            Label = "Transport security",
            IsRequired = false)]
        [DataMember(Name = "Security", Order = 4)]
        public Security Security { get; set; }

        [JsonConfEditor(IsRequired = false,
            Label = "Authentication type",
            DefaultValue = AuthenticationType.UserCredentials, Hidden = true, ShowWhen = ".parent._children{.key == 'UseCredentialsFromSmtpServer' && .value == false }")]
        [DataMember(Name = "AuthType", Order = 6)]
        public AuthenticationType AuthType { get; set; }

        [JsonConfEditor(ClearOnCopy = false, IsRequired = false, 
            Label = "Username", Hidden = true, ShowWhen = ".parent._children{.key == 'UseCredentialsFromSmtpServer' && .value == false }")]
        [DataMember(Name = "Username", Order = 7)]
        public string Username { get; set; }

        /// <summary>
        /// Marked as a password so the editor masks it. It appears only when SMTP credentials are
        /// not reused and AuthType is UserCredentials.
        /// </summary>
        [Security(IsPassword = true)]
        [JsonConfEditor(ClearOnCopy = false, IsRequired = false, 
            Label = "Password", Hidden = true, ShowWhen = ".parent{._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&._children{.key == 'AuthType' && .value == 'UserCredentials' }}")]
        [DataMember(Name = "Password", Order = 8)]
        public string Password { get; set; }

        /// <summary>
        /// TenantId, ClientId, ClientSecret and Scope share one condition: SMTP credentials are not
        /// reused and AuthType is Office365OAuth.
        /// </summary>
        [JsonConfEditor(IsRequired = false,
            Label = "Tenant ID", Hidden = true, ShowWhen = ".parent{._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&._children{.key == 'AuthType' && .value == 'Office365OAuth' }}")]
        [DataMember(Name = "TenantId", Order = 9)]
        public string TenantId { get; set; }
        
        [JsonConfEditor(IsRequired = false,
            Label = "Application (client) ID", Hidden = true, ShowWhen = ".parent{._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&._children{.key == 'AuthType' && .value == 'Office365OAuth' }}")]
        [DataMember(Name = "ClientId", Order = 10)]
        public string ClientId { get; set; }

        [Security(IsPassword = true)]
        [JsonConfEditor(IsRequired = false,
            Label = "Client Secret", Hidden = true, ShowWhen = ".parent{._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&._children{.key == 'AuthType' && .value == 'Office365OAuth' }}")]
        [DataMember(Name = "ClientSecret", Order = 11)]
        public string ClientSecret { get; set; }

        /// <summary>
        /// The initializer repeats the editor DefaultValue, so an instance built in code carries
        /// the same scope the editor shows.
        /// </summary>
        [JsonConfEditor(IsRequired = false,
            Label = "Scope", DefaultValue = "https://outlook.office365.com/.default",Hidden = true, ShowWhen = ".parent{._children{.key == 'UseCredentialsFromSmtpServer' && .value == false } &&._children{.key == 'AuthType' && .value == 'Office365OAuth' }}")]
        [DataMember(Name = "Scope", Order = 12)]
        public string Scope { get; set; } = "https://outlook.office365.com/.default";

        /// <summary>
        /// Min = 0 keeps negative counts out of the editor. The misspelled name is also the stored
        /// key, so renaming the DataMember would orphan saved values.
        /// </summary>
        [JsonConfIntegerEditor(IsRequired = false, DefaultValue = 0,
            Label = "Past messages to check on connect",
            Min = 0, HelpText = "Number of past messages to check and process on connect.")]
        [DataMember(Name = "PastMessagedToCheckOnConnect", Order = 13)]
        public int PastMessagedToCheckOnConnect { get; set; }

        public override bool Equals(object obj)
        {
            // A null or differently typed object becomes null after the cast, and the typed
            // overload returns false for null.
            return Equals(obj as DeliveryNotificationsListenerConfig);
        }

        public bool Equals(DeliveryNotificationsListenerConfig other)
        {
            // Compares all twelve settings; strings use ordinal, case-sensitive equality. For
            // example, hosts "imap.local" and "IMAP.local" make two configs unequal.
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
        /// Hashes only seven of the twelve compared fields. Configs that differ only in AuthType or
        /// OAuth fields therefore share a hash code but still compare unequal, which keeps equal
        /// objects hashing equally.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1830362384;
            // EqualityComparer<string>.Default returns 0 for a null string, so unset strings
            // contribute nothing and do not throw.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Host);
            // Each step multiplies the running value and adds the next field's hash; overflow
            // wraps around under the default unchecked arithmetic.
            hashCode = hashCode * -1521134295 + Port.GetHashCode();
            hashCode = hashCode * -1521134295 + UseCredentialsFromSmtpServer.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Username);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Password);
            hashCode = hashCode * -1521134295 + Security.GetHashCode();
            hashCode = hashCode * -1521134295 + PastMessagedToCheckOnConnect.GetHashCode();
            return hashCode;
        }
    }

    /// <summary>
    /// Members are virtual so derived message types can change their editor attributes or defaults.
    /// </summary>
    [DataContract]
    public class EmailBody
    {
        [JsonConfEditor(IsRequired = false)]
        [DataMember(Name = "Body", Order = 1)]
        public virtual EkPlaceholderText Body { get; set; }

        [JsonConfEditor(IsRequired = false, HelpText = "Choose type of the body field:\n" +
            " - Static: Is used by default for all notifications.\n" +
            " - Dynamic: Is used only for digest notifications, when Email type 'SingleEmail' is choosen, so that you can construct your body with values from multiple objects.", 
            DefaultValue = "Static")]
        [DataMember(Name = "Type", Order = 2)]
        public virtual Type Type { get; set; }

        /// <summary>
        /// The editor default is "Plaintext"; the stored key is "BodyType".
        /// </summary>
        [JsonConfEditor(IsRequired = false, DefaultValue = "Plaintext")]
        [DataMember(Name = "BodyType", Order = 3)]
        public virtual EmailBodyType BodyType { get; set; }
    }

    /// <summary>
    /// The recipient lists have no initializers and may be null when absent from the configuration,
    /// unlike EmailBody and Attachments, which start empty.
    /// </summary>
    [DataContract]
    public class EmailMessage
    {
        /// <summary>
        /// Serialized as "ToRecipients", and likewise "CcRecipients" and "BccRecipients" below; the
        /// keys, not the property names, must stay stable for saved configurations.
        /// </summary>
        [JsonConfEditor(Label = "To")]
        [DataMember(Name = "ToRecipients", Order = 1)]
        public IEnumerable<DynamicEmailAddress> To { get; set; }

        [JsonConfEditor(Label = "CC")]
        [DataMember(Name = "CcRecipients", Order = 2)]
        public IEnumerable<DynamicEmailAddress> Cc { get; set; }

        [JsonConfEditor(Label = "BCC")]
        [DataMember(Name = "BccRecipients", Order = 3)]
        public IEnumerable<DynamicEmailAddress> Bcc { get; set; }

        [JsonConfEditor(IsRequired = false)]
        [DataMember(Name = "Subject", Order = 4)]
        public virtual EkPlaceholderText Subject { get; set; }

        [JsonConfEditor(Label = "Body")]
        [DataMember(Name = "EmailBody", Order = 5)]
        public virtual List<EmailBody> EmailBody { get; set; } = new List<EmailBody>();

        /// <summary>
        /// The DataMember order jumps from 5 to 7. Order only sets relative position, so the gap
        /// has no effect.
        /// </summary>
        [JsonConfEditor(Label = "Attachments", IsRequired = false)]
        [DataMember(Name = "Attachments", Order = 7)]
        public virtual List<Attachment> Attachments { get; set; } = new List<Attachment>();
    }

    /// <summary>
    /// All its members use Order 0, so their stored order is not set by Order values.
    /// </summary>
    [DataContract]
    public class EmailNotification : EmailMessage
    {
        /// <summary>
        /// Defaults to Source. This choice controls which of the following fields the editor shows:
        /// Reference reveals MultiLevelReferences, Specify reveals the search filters, sort and
        /// exclusion flag.
        /// </summary>
        [JsonConfEditor(Label = "Values from", IsRequired = false, DefaultValue = ValueFromExt.Source, 
            HelpText = "Whether to expand dynamic expressions in subject, body and recipients' addresses from trigger source, vault search result, objects found using Specify search, or objects referenced from the trigger source.")]
        [DataMember(Name = "ValueFrom", Order = 0)]
        public ValueFromExt ValueFrom { get; set; }

        [JsonConfEditor(IsRequired = false,
            Hidden = true, Label = "Multi-level References",
            ChildName = "Multi-level Reference",
            ShowWhen = ".parent{  ._children{ .key == 'ValueFrom' && .value == 'Reference' }}",
            HelpText = "Setup multi-level reference connections between objects for finding source object for e-mail values. Objects can be filtered on each level and they can be connected directly or indirectly.")]
        [DataMember(Name = "MultiLevelReferences", Order = 0)]
        public IEnumerable<TargetObjectMultiLevel> MultiLevelReferences { get; set; }
        
        /// <summary>
        /// Filters are ORed together, and conditions inside one filter are ANDed.
        /// </summary>
        [JsonConfEditor(IsRequired = false,
            ChildName = "Static search filter",
            Label = "Static search filters for 'Values from'",
            HelpText = "Static vault search filters used when 'Values from' is 'Specify'. \n" +
                "Multiple search filters are combined with OR (at least one must be satisfied). \n" +
                "Multiple conditions inside a single filter are combined with AND (all must be satisfied).",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueFrom' && .value == 'Specify' }}")]
        [DataMember(Name = "StaticSpecifySearchFilters", Order = 0)]
        public IEnumerable<Filter> StaticSpecifySearchFilters { get; set; }

        [JsonConfEditor(IsRequired = false,
            Label = "Search results sort",
            HelpText = "Sort search results when 'Values from' is 'Specify'.",
            Hidden = true,
            ShowWhen = ".parent{  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}")]
        [DataMember(Name = "SpecifySearchSort", Order = 0)]
        public VaultSearchSort SpecifySearchSort { get; set; }

        /// <summary>
        /// The property name differs from its stored key "ExcludeSourceFromSpecifySearchResults";
        /// keep the key when renaming.
        /// </summary>
        [JsonConfEditor(IsRequired = false, DefaultValue = false,
           Label = "Exclude source from search results",
            HelpText = "Whether to exclude source object from vault search results when using 'Specify'.",
           Hidden = true,
           ShowWhen = ".parent{ ._children{ .key == 'ValueFrom' && .value == 'Specify' } }")]
        [DataMember(Name = "ExcludeSourceFromSpecifySearchResults", Order = 0)]
        public bool ExcludeSourceFromVaultSearchResults { get; set; }


        /// <summary>
        /// The editor default is null, but the initializer gives an empty list to instances created
        /// in code.
        /// </summary>
        [JsonConfEditor(IsRequired = false, DefaultValue = null,
            ChildName = "Dynamic search filter",
            Label = "Dynamic search filters for 'Values from'",
            HelpText = "Dynamic vault search filters used when 'Values from' is 'Specify'. Dynamic expressions in these filters will be resolved from trigger source. \n" +
                "Multiple search filters are combined with OR (at least one must be satisfied). \n" +
                "Multiple conditions inside a single filter are combined with AND (all must be satisfied).",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueFrom' && .value == 'Specify' } }")]
        [DataMember(Name = "DynamicSpecifySearchFilters", Order = 0)]
        public IEnumerable<PropertyCondition> DynamicSpecifySearchFilters { get; set; } = new List<PropertyCondition>();
    }
}
