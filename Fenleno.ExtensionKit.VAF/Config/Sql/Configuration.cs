/*
 * Defines the SQL integration settings: a database connection string whose password can be stored
 * in a separate field, and the groups of SQL integration rules. When SecurePassword is on,
 * GetValue builds the connection string to use by removing any password from the typed string and
 * appending the stored Password instead.
 */
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.Sql
{

    [DataContract]
    public class ConnectionString
    {
        /// <summary>
        /// Raw connection string as entered in the editor; GetValue returns it unchanged unless
        /// SecurePassword is on.
        /// </summary>
        string value;
        [DataMember(Order = 1, Name = "Value")]
        [JsonConfEditor(IsRequired = true, Label = "Value", HelpText = "Database connection string. \nExample: Data Source=[SERVER_NAME];Initial Catalog=[DATABASE_NAME];Persist Security Info=True;User ID=[USER];Password=[PASS]")]
        public string Value { get => value; set => this.value = value; }

        bool securePassword;
        [DataMember(Order = 2, Name = "SecurePassword")]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Use secure password", HelpText = "Set password to use in connection string. Any password value specified in connection string above will be overriden.")]
        public bool SecurePassword { get => securePassword; set => securePassword = value; }

        string password;
        /// <summary>
        /// Marked as a password for the configuration editor and shown only while SecurePassword is
        /// true.
        /// </summary>
        [Security(IsPassword = true)]
        [DataMember(Order = 3, Name = "Password")]
        [JsonConfEditor(IsRequired = false, Label = "Password", HelpText = "Password to use in connection string.", Hidden = true, ShowWhen = ".parent._children{.key == 'SecurePassword' && .value == true }")]
        public string Password { get => password; set => password = value; }

        /// <summary>
        /// Example: with Value "Data Source=s;Password=x;User ID=u" and Password "p", the
        /// "Password=x" segment is removed up to its ';', giving "Data Source=s;;User
        /// ID=u;Password=p;".
        /// </summary>
        public string GetValue()
        {
            if (!SecurePassword)
            {
                return Value;
            }
            else
            {
                var connectionString = Value;
                int from = connectionString.IndexOf("Password=");
                int to;

                if (from >= 0)
                {
                    // The password value ends at the next ';', or at the end of the string if it
                    // is the last segment.
                    int next = connectionString.IndexOf(';', from + 1);
                    to = next >= 0 ? next : connectionString.Length;
                    connectionString = connectionString.Remove(from, to - from);
                }
                // An empty character array makes TrimEnd remove trailing white space.
                connectionString = connectionString.TrimEnd(new char[] { });
                // Trailing semicolons are removed so the appended ";Password=" segment does not
                // follow a doubled separator.
                connectionString = connectionString.TrimEnd(new char[] { ';' });
                connectionString += ";Password=" + Password + ";";
                return connectionString;
            }

        }
    }

    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<SqlIntegrationRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// Unlike the macro-property configuration, this override keeps the rule groups in the base
        /// class storage.
        /// </summary>
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override IEnumerable<RuleGroup<SqlIntegrationRule>> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
    }
}
