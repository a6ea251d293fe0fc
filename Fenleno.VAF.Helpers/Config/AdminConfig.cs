/*
 * Holds the settings for connecting to a vault as an administrator: account type, domain, username
 * and password. They are serialized through data contract members and edited in the VAF
 * configuration editor. Equality compares all four values, so two instances with the same settings
 * are equal even when they are different objects, and their hash codes match.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.VAF.Helpers.Config
{
    [DataContract]
    public class AdminConfig : IEquatable<AdminConfig>
    {
        [DataMember(Name = "UserAccountType", Order = 1)]
        [JsonConfEditor(Label = "User account type", ClearOnCopy = false, DefaultValue = LoginType.MFiles)]
        public LoginType UserAccountType { get; set; } = LoginType.MFiles;

        /// <summary>
        /// The editor shows this field only when the sibling UserAccountType value is Windows, so
        /// it is ignored for M-Files logins.
        /// </summary>
        [DataMember(Name = "Domain", Order = 2)]
        [JsonConfEditor(Label = "Domain", ClearOnCopy = false, Hidden = true, DefaultValue = null, ShowWhen = ".parent._children{.key == 'UserAccountType' && .value == 'Windows' }")]
        public string Domain { get; set; } = null;

        [DataMember(Name = "Username", Order = 3)]
        [JsonConfEditor(Label = "Username", ClearOnCopy = false, DefaultValue = null)]
        public string Username { get; set; } = null;

        [DataMember(Name = "Password", Order = 4)]
        [JsonConfEditor(Label = "Password", ClearOnCopy = false, DefaultValue = null)]
        public string Password { get; set; } = null;

        /// <summary>
        /// MFiles is 0, so it is the enum default as well as the property default.
        /// </summary>
        public enum LoginType
        {
            MFiles = 0,
            Windows
        }

        /// <summary>
        /// A null exception still produces a finding; the interpolated message then ends after the
        /// fixed text.
        /// </summary>
        public static ValidationFinding ErrorConnectingToVaultValidationMessage(Exception e) => new ValidationFinding(
            ValidationFindingType.Error,
            "Admin connection settings",
            $"Error connecting to vault as admin. {e?.Message}"
        );


        /// <summary>
        /// Delegates to the object overload so both paths share the same comparison.
        /// </summary>
        public bool Equals(AdminConfig obj) => this.Equals((object)obj);

        /// <summary>
        /// Returns false for null and for objects that are not AdminConfig; strings compare by
        /// value, and null equals only null.
        /// </summary>
        public override bool Equals(object obj)
        {
            var config = obj as AdminConfig;
            return config != null &&
                   UserAccountType == config.UserAccountType &&
                   Domain == config.Domain &&
                   Username == config.Username &&
                   Password == config.Password;
        }

        public override int GetHashCode()
        {
            // Combines each field into the seed with a fixed multiplier; the default string
            // comparer hashes null without throwing.
            var hashCode = -1880893177;
            hashCode = hashCode * -1521134295 + UserAccountType.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Domain);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Username);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Password);
            return hashCode;
        }

        /// <summary>
        /// The default comparer handles nulls itself (both null gives true, one null gives false),
        /// so the `config != null` check in Equals does not recurse.
        /// </summary>
        public static bool operator ==(AdminConfig left, AdminConfig right)
        {
            return EqualityComparer<AdminConfig>.Default.Equals(left, right);
        }

        public static bool operator !=(AdminConfig left, AdminConfig right)
        {
            return !(left == right);
        }
    }
}
