/*
 * Holds a database connection setting for the VAF configuration editor and produces the final
 * connection string from it. The editor attributes show either the single Value field or the
 * separate Data Source, Initial Catalog, Persist Security Info and User ID fields, depending on
 * SingleLineConnectionString. They reveal Password when a secure password is chosen or the
 * separate fields are in use. GetValue reads the same switches: single-line mode returns Value,
 * optionally with its password swapped for Password, and the other mode assembles the string from
 * the parts.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    [DataContract]
    public class ConnectionString
    {
        /// <summary>
        /// Database, Value and Data Source can be viewed by configuration administrators but
        /// changed only by system administrators; configuration administrators can change the other
        /// fields.
        /// </summary>
        [JsonConfEditor(IsRequired = false, DefaultValue = Database.SqlServer, Label = "Database", HelpText = "Type of sql database to connect to.")]
        [DataMember(Order = 0)]
        [Security(ViewBy = SecurityAttribute.UserLevel.ConfigurationAdministrator, ChangeBy = SecurityAttribute.UserLevel.SystemAdministrator)]
        public virtual Database Database { get; set; } = Database.SqlServer;

        /// <summary>
        /// The editor hides this switch when Database is Oracle, MySql or PostgreSql, but GetValue
        /// still reads its stored value.
        /// </summary>
        [JsonConfEditor(IsRequired = false, DefaultValue = true, Label = "Single line connection string", HelpText = "Set to false when you want to configure each connection parameter separately (Data Source, Initial Catalog, etc.).", Hidden = false, HideWhen = ".parent{._children{.key == 'Database' && .value == 'Oracle' } || ._children{.key == 'Database' && .value == 'MySql' } || ._children{.key == 'Database' && .value == 'PostgreSql' } }")]
        [DataMember(Order = 1)]
        [Security(ViewBy = SecurityAttribute.UserLevel.ConfigurationAdministrator, ChangeBy = SecurityAttribute.UserLevel.ConfigurationAdministrator)]
        public bool SingleLineConnectionString { get; set; } = true; // Setting it to true ensures that previously set scenarios are not changed.

        [JsonConfEditor(IsRequired = false, Label = "Value", HelpText = "Database connection string.\nExample: Data Source=[SERVER_NAME];Initial Catalog=[DATABASE_NAME];Persist Security Info=True;User ID=[USER];Password=[PASS]", Hidden = false, HideWhen = ".parent._children{.key == 'SingleLineConnectionString' && .value == false }")]
        [DataMember(Order = 2)]
        [Security(ViewBy = SecurityAttribute.UserLevel.ConfigurationAdministrator, ChangeBy = SecurityAttribute.UserLevel.SystemAdministrator)]
        public string Value { get; set;  }

        [JsonConfEditor(IsRequired = false, Label = "Data Source", HelpText = "Specify the data source (server address) using the domain name or IP address of the source.", Hidden = true, ShowWhen = ".parent._children{.key == 'SingleLineConnectionString' && .value == false }")]
        [DataMember(Order = 3)]
        [Security(ViewBy = SecurityAttribute.UserLevel.ConfigurationAdministrator, ChangeBy = SecurityAttribute.UserLevel.SystemAdministrator)]
        public string DataSource { get; set;  }
        
        [JsonConfEditor(IsRequired = false, Label = "Initial Catalog", HelpText = "Specify the name of the initial catalog (database) to use.", Hidden = true, ShowWhen = ".parent._children{.key == 'SingleLineConnectionString' && .value == false }")]
        [DataMember(Order = 4)]
        [Security(ViewBy = SecurityAttribute.UserLevel.ConfigurationAdministrator, ChangeBy = SecurityAttribute.UserLevel.ConfigurationAdministrator)]
        public string InitialCatalog { get; set; }

        [JsonConfEditor(IsRequired = false, DefaultValue = true, Label = "Persist Security Info", Hidden = true, ShowWhen = ".parent._children{.key == 'SingleLineConnectionString' && .value == false }")]
        [DataMember(Order = 5)]
        [Security(ViewBy = SecurityAttribute.UserLevel.ConfigurationAdministrator, ChangeBy = SecurityAttribute.UserLevel.ConfigurationAdministrator)]
        public bool PersistSecurityInfo { get; set; } = true;

        [JsonConfEditor(IsRequired = false, Label = "User ID", HelpText = "User to use in connection string.", Hidden = true, ShowWhen = ".parent._children{.key == 'SingleLineConnectionString' && .value == false }")]
        [DataMember(Order = 6)]
        [Security(ViewBy = SecurityAttribute.UserLevel.ConfigurationAdministrator, ChangeBy = SecurityAttribute.UserLevel.ConfigurationAdministrator)]
        public string UserID { get; set; }

        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Use secure password", HelpText = "Set password to use in connection string. Any password value specified in connection string above will be overriden.", Hidden = false, HideWhen = ".parent._children{.key == 'SingleLineConnectionString' && .value == false }")]
        [DataMember(Order = 7)]
        [Security(ViewBy = SecurityAttribute.UserLevel.ConfigurationAdministrator, ChangeBy = SecurityAttribute.UserLevel.ConfigurationAdministrator)]
        public bool SecurePassword { get; set; }

        /// <summary>
        /// This field is stored with IsPassword set. It is shown when SecurePassword is true or the
        /// separate fields are used.
        /// </summary>
        [JsonConfEditor(IsRequired = false, Label = "Password", HelpText = "Password to use in connection string.", Hidden = true, ShowWhen = ".parent{._children{.key == 'SecurePassword' && .value == true } ||._children{.key == 'SingleLineConnectionString' && .value == false } }")]
        [DataMember(Order = 8)]
        [Security(IsPassword = true, ViewBy = SecurityAttribute.UserLevel.ConfigurationAdministrator, ChangeBy = SecurityAttribute.UserLevel.ConfigurationAdministrator)]
        public string Password { get; set; }

        /// <summary>
        /// Database is not read here, so the same key names are produced whichever database is
        /// selected.
        /// </summary>
        public string GetValue()
        {
            // In single-line mode without SecurePassword, Value is returned unchanged, including
            // when it is null.
            if (SingleLineConnectionString)
            {
                if (!SecurePassword)
                {
                    return Value;
                }

                string connectionString = Value;
                if (string.IsNullOrWhiteSpace(connectionString))
                {
                    return connectionString;
                }

                // Only the first "Password=" is removed, and the search is case-sensitive, so
                // "password=" stays. Example: Value "Data Source=s;Password=old;User ID=u" with
                // Password "p" loses "Password=old", leaving "Data Source=s;;User ID=u", and
                // returns "Data Source=s;;User ID=u;Password=p;".
                int idx = connectionString.IndexOf("Password=", StringComparison.Ordinal);

                if (idx >= 0)
                {
                    // Searching from idx + 1 finds the semicolon that ends this entry; with none,
                    // the password runs to the end of the string.
                    int endIdx = connectionString.IndexOf(';', idx + 1);
                    endIdx = endIdx < 0 ? connectionString.Length : endIdx;

                    connectionString = connectionString.Remove(idx, endIdx - idx);
                }

                // Trailing whitespace and then trailing semicolons are stripped before one
                // separator and the Password entry are appended; "a=1; " becomes
                // "a=1;Password=p;".
                connectionString = connectionString.TrimEnd();
                connectionString = connectionString.TrimEnd(';');
                return connectionString + ";" + $"Password={Password};";
            }

            // The parts are inserted verbatim, and Persist Security Info renders as True or False.
            // A null part leaves its key empty, e.g. "Password=". Unlike the single-line form, the
            // result has no trailing semicolon.
            return $"Data Source={DataSource};Initial Catalog={InitialCatalog};Persist Security Info={PersistSecurityInfo};User ID={UserID};Password={Password}";
        }
    }
}
