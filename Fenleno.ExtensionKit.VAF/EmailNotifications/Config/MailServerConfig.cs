/*
 * Holds SMTP connection settings that the configuration editor edits and that data contract
 * serialization stores, and compares them by value across all seven settings. The JSON editor
 * attributes give each property its label and whether it is required, and some of them a default.
 * The DataMember orders fix the serialized member order from Host to From. Equals, GetHashCode and
 * the == and != operators all rest on the same field comparison, so two instances loaded from
 * identical settings compare equal and hash alike.
 */
namespace Fenleno.ExtensionKit.VAF.EmailNotifications.Config
{
    using MFiles.VAF.Configuration;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Under DataContract only properties marked DataMember are serialized, so a new setting needs
    /// that attribute as well as an editor attribute to be stored and edited.
    /// </summary>
    [DataContract]
    public class MailServerConfig : IEquatable<MailServerConfig>
    {
        #region JsonConfEditorAttribute BaseClass
        [MFiles.VAF.Configuration.JsonConfEditorAttribute
        (
            ClearOnCopy = false,
            IsRequired = true,
            Label = "SMTP server"
        )]
        #endregion
        [DataMember(Order = 1)]
        public String Host { get; set; }

        #region JsonConfIntegerEditorAttribute BaseClass
        [MFiles.VAF.Configuration.JsonConfIntegerEditorAttribute
        (
            ClearOnCopy = false,
            IsRequired = true,
            Label = "SMTP server port"
        )]
        #endregion
        [DataMember(Order = 2)]
        public Int32 Port { get; set; }

        #region JsonConfEditorAttribute BaseClass
        /// <summary>
        /// The editor falls back to Auto when no transport security is chosen.
        /// </summary>
        [MFiles.VAF.Configuration.JsonConfEditorAttribute
        (
            DefaultValue = Security.Auto,
            Label = "Transport security",
            IsRequired = false
        )]
        #endregion
        [DataMember(Order = 3)]
        public Security Security { get; set; }

        #region JsonConfEditorAttribute BaseClass
        [MFiles.VAF.Configuration.JsonConfEditorAttribute
        (
            ClearOnCopy = false,
            IsRequired = false,
            Label = "Username",
            DefaultValue = null
        )]
        #endregion
        [DataMember(Order = 4)]
        public String Username { get; set; }

        #region SecurityAttribute Class
        /// <summary>
        /// IsPassword marks this value as a password for the configuration editor; equality and
        /// hashing still compare it as an ordinary string.
        /// </summary>
        [Security(IsPassword = true)]
        #endregion
        #region JsonConfEditorAttribute BaseClass
        [MFiles.VAF.Configuration.JsonConfEditorAttribute
        (
            ClearOnCopy = false,
            IsRequired = false,
            Label = "Password",
            DefaultValue = null
        )]
        #endregion
        [DataMember(Order = 5)]
        public String Password { get; set; }

        #region JsonConfEditorAttribute BaseClass
        [MFiles.VAF.Configuration.JsonConfEditorAttribute
        (
            ClearOnCopy = false,
            IsRequired = false,
            Label = "Local domain",
            DefaultValue = null
        )]
        #endregion
        [DataMember(Order = 6)]
        public String LocalDomain { get; set; }

        #region JsonConfEditorAttribute BaseClass
        [MFiles.VAF.Configuration.JsonConfEditorAttribute
        (
            ClearOnCopy = false,
            IsRequired = true,
            Label = "Sender's e-mail address"
        )]
        #endregion
        [DataMember(Order = 7)]
        public String From { get; set; }

        public override bool Equals(object obj)
        {
            // The as cast turns null or any object that is not a MailServerConfig into null, so
            // the typed overload returns false for it.
            return Equals(obj as MailServerConfig);
        }

        public bool Equals(MailServerConfig other)
        {
            // The other != null check goes through the overloaded operators to
            // EqualityComparer.Default, which tests for null before calling Equals, so it does not
            // recurse. The string comparisons are ordinal and case-sensitive, so the hosts "SMTP"
            // and "smtp" differ, while two null strings count as equal.
            return other != null &&
                   Host == other.Host &&
                   Port == other.Port &&
                   Username == other.Username &&
                   Password == other.Password &&
                   LocalDomain == other.LocalDomain &&
                   this.Security == other.Security &&
                   From == other.From;
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running value and adds one field's hash, using the same
            // seven fields that Equals compares, so equal instances always get equal hashes. The
            // arithmetic wraps on overflow in the default unchecked context, and a null string
            // adds 0.
            var hashCode = -1830362384;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Host);
            hashCode = hashCode * -1521134295 + Port.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Username);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Password);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LocalDomain);
            hashCode = hashCode * -1521134295 + this.Security.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(From);
            return hashCode;
        }

        public static bool operator ==(MailServerConfig left, MailServerConfig right)
        {
            // The default comparer returns true when both sides are null and false when only one
            // is; otherwise it calls Equals(MailServerConfig).
            return EqualityComparer<MailServerConfig>.Default.Equals(left, right);
        }

        public static bool operator !=(MailServerConfig left, MailServerConfig right)
        {
            return !(left == right);
        }
    }
}
