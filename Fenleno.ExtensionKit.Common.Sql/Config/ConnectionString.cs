/*
 * Holds the settings for one database connection and turns them into a connection string. The
 * configuration editor attributes decide which fields an administrator sees. The Database choice
 * decides whether the single-line toggle appears, and that toggle switches between a raw Value and
 * the separate Data Source, Initial Catalog, Persist Security Info, User ID and Password fields.
 * GetValue reads these properties each time it is called. It returns the raw string, or the raw
 * string with the configured Password spliced in, or a string assembled from the separate fields.
 * ExcelConnectionString serializes its own DatabaseType member in place of Database.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    [DataContract]
    public class ConnectionString
    {
        /// <summary>
        /// Backs the virtual Database property and defaults to SqlServer, the only choice under
        /// which the editor keeps the single-line toggle visible.
        /// </summary>
        private Database database = Database.SqlServer;

        /// <summary>
        /// Virtual so that ExcelConnectionString can override it. GetValue never reads it, so the
        /// chosen database has no effect on the string that is built.
        /// </summary>
        [Security(
            ChangeBy = SecurityAttribute.UserLevel.SysAdmin,
            ViewBy = SecurityAttribute.UserLevel.Validation)]
        [DataMember(Order = 0, Name = "Database")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = Database.SqlServer,
            Label = "Database",
            HelpText = "Type of sql database to connect to.")]
        public virtual Database Database
        {
            get { return this.database; }
            set { this.database = value; }
        }

        /// <summary>
        /// Defaults to true, so GetValue uses the raw Value unless the editor switches to separate
        /// fields. While the toggle is hidden for a non-SqlServer database, the stored value stays
        /// in effect.
        /// </summary>
        private bool singleLineConnectionString = true;

        /// <summary>
        /// HideWhen compares the sibling keyed 'Database' against the nameof text of the enum
        /// members, which hides the toggle for Oracle, MySql and PostgreSql. Renaming the Database
        /// DataMember name or those enum members breaks the match.
        /// </summary>
        [Security(
            ChangeBy = SecurityAttribute.UserLevel.Validation,
            ViewBy = SecurityAttribute.UserLevel.Validation)]
        [DataMember(Order = 1, Name = "SingleLineConnectionString")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = true,
            Label = "Single line connection string",
            HelpText = "Set to false when you want to configure each connection parameter separately (Data " +
            "Source, Initial Catalog, etc.).",
            Hidden = false,
            HideWhen = ".parent{" +
                "._children{.key == 'Database' && .value == '" + nameof(Database.Oracle) + "' } || " +
                "._children{.key == 'Database' && .value == '" + nameof(Database.MySql) + "' } || " +
                "._children{.key == 'Database' && .value == '" + nameof(Database.PostgreSql) + "' } }")]
        public bool SingleLineConnectionString
        {
            get { return this.singleLineConnectionString; }
            set { this.singleLineConnectionString = value; }
        }

        private string value;

        /// <summary>
        /// The editor shows this field unless the single-line toggle is false. GetValue reads it
        /// only in single-line mode, and returns null or whitespace unchanged.
        /// </summary>
        [Security(
            ChangeBy = SecurityAttribute.UserLevel.SysAdmin,
            ViewBy = SecurityAttribute.UserLevel.Validation)]
        [DataMember(Order = 2, Name = "Value")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Value",
            HelpText = "Database connection string." +
            "\nExample: Data Source=[SERVER_NAME];Initial Catalog=[DATABASE_NAME];Persist Security Info=True;" +
            "User ID=[USER];Password=[PASS]",
            Hidden = false,
            HideWhen = ".parent._children{" +
                ".key == 'SingleLineConnectionString' && .value == false " +
                "}")]
        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        private string dataSource;

        /// <summary>
        /// This field, InitialCatalog, PersistSecurityInfo and UserID are shown only when the
        /// toggle is false, and only the multi-field branch of GetValue reads them.
        /// </summary>
        [Security(
            ChangeBy = SecurityAttribute.UserLevel.SysAdmin,
            ViewBy = SecurityAttribute.UserLevel.Validation)]
        [DataMember(Order = 3, Name = "DataSource")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Data Source",
            HelpText = "Specify the data source (server address) using the domain name or IP address of the source.",
            Hidden = true,
            ShowWhen = ".parent._children{" +
                ".key == 'SingleLineConnectionString' && .value == false " +
                "}")]
        public string DataSource
        {
            get { return this.dataSource; }
            set { this.dataSource = value; }
        }

        private string initialCatalog;

        [Security(
            ChangeBy = SecurityAttribute.UserLevel.Validation,
            ViewBy = SecurityAttribute.UserLevel.Validation)]
        [DataMember(Order = 4, Name = "InitialCatalog")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Initial Catalog",
            HelpText = "Specify the name of the initial catalog (database) to use.",
            Hidden = true,
            ShowWhen = ".parent._children{" +
               ".key == 'SingleLineConnectionString' && .value == false " +
               "}")]
        public string InitialCatalog
        {
            get { return this.initialCatalog; }
            set { this.initialCatalog = value; }
        }

        /// <summary>
        /// Defaults to true; string.Format writes it into the assembled string as True or False.
        /// </summary>
        private bool persistSecurityInfo = true;

        [Security(
            ChangeBy = SecurityAttribute.UserLevel.Validation,
            ViewBy = SecurityAttribute.UserLevel.Validation)]
        [DataMember(Order = 5, Name = "PersistSecurityInfo")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = true,
            Label = "Persist Security Info",
            Hidden = true,
            ShowWhen = ".parent._children{" +
                ".key == 'SingleLineConnectionString' && .value == false " +
                "}")]
        public bool PersistSecurityInfo
        {
            get { return this.persistSecurityInfo; }
            set { this.persistSecurityInfo = value; }
        }

        private string userID;

        [Security(
            ChangeBy = SecurityAttribute.UserLevel.Validation,
            ViewBy = SecurityAttribute.UserLevel.Validation)]
        [DataMember(Order = 6, Name = "UserID")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "User ID",
            HelpText = "User to use in connection string.",
            Hidden = true,
            ShowWhen = ".parent._children{" +
                ".key == 'SingleLineConnectionString' && .value == false " +
                "}")]
        public string UserID
        {
            get { return this.userID; }
            set { this.userID = value; }
        }

        private bool securePassword = false;

        /// <summary>
        /// Hidden in multi-field mode, where Password is read regardless. In single-line mode it
        /// makes GetValue strip the first Password= entry from Value and append the configured
        /// Password.
        /// </summary>
        [Security(
            ChangeBy = SecurityAttribute.UserLevel.Validation,
            ViewBy = SecurityAttribute.UserLevel.Validation)]
        [DataMember(Order = 7, Name = "SecurePassword")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = false,
            Label = "Use secure password",
            HelpText = "Set password to use in connection string. Any password value specified in connection string above will be overriden.",
            Hidden = false,
            HideWhen = ".parent._children{" +
                ".key == 'SingleLineConnectionString' && .value == false " +
                "}")]
        public bool SecurePassword
        {
            get { return this.securePassword; }
            set { this.securePassword = value; }
        }

        private string password;

        /// <summary>
        /// IsPassword marks the value as a secret in the configuration. The editor shows it when
        /// SecurePassword is true or the toggle is false, which are the two cases in which GetValue
        /// reads it.
        /// </summary>
        [Security(
            IsPassword = true,
            ChangeBy = SecurityAttribute.UserLevel.Validation,
            ViewBy = SecurityAttribute.UserLevel.Validation)]
        [DataMember(Order = 8, Name = "Password")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Password",
            HelpText = "Password to use in connection string.",
            Hidden = true,
            ShowWhen = ".parent{" +
                "._children{.key == 'SecurePassword' && .value == true } ||" +
                "._children{.key == 'SingleLineConnectionString' && .value == false } }")]
        public string Password
        {
            get { return this.password; }
            set { this.password = value; }
        }

        /// <summary>
        /// Branches on SingleLineConnectionString first and then on SecurePassword. Nothing is
        /// cached, so each call reflects the current property values.
        /// </summary>
        public string GetValue()
        {
            if (this.SingleLineConnectionString)
            {
                // Check if should replace password
                if (this.SecurePassword)
                {
                    // Replace password in connection string with the configured password
                    string value = Value;
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        return value;
                    }
                    // This is an ordinal, case-sensitive search for the first Password= key. The
                    // entry it finds runs up to the next semicolon or, failing that, to the end of
                    // the string.
                    int pwdIndex = value.IndexOf("Password=", System.StringComparison.Ordinal);
                    int nextIndex = -1;
                    if (pwdIndex >= 0)
                    {
                        nextIndex = value.IndexOf(';', pwdIndex + 1);
                        if (nextIndex < 0)
                        {
                            nextIndex = value.Length;
                        }
                        // Example: 'Data Source=s;Password=x' gives pwdIndex 14 and nextIndex 24
                        // (the length), so Remove leaves 'Data Source=s;'.
                        value = value.Remove(pwdIndex, nextIndex - pwdIndex);
                    }
                    // Trailing spaces and then semicolons are trimmed so the appended entry
                    // follows a single separator. In the example, 'Data Source=s;' becomes 'Data
                    // Source=s', and with Password 'p' the result is 'Data Source=s;Password=p;'.
                    value = value.TrimEnd();
                    value = value.TrimEnd(';');
                    // A null Password interpolates as empty and yields a trailing 'Password=;'.
                    return $"{value};Password={Password};";
                }
                // Without SecurePassword the stored Value is returned untouched, including null.
                return Value;
            }
            else
            {
                // Multi-field mode adds no trailing semicolon. Null fields format as empty, so an
                // unset Password leaves 'Password=' at the end.
                return string.Format(
                    "Data Source={0};Initial Catalog={1};Persist Security Info={2};User ID={3};Password={4}",
                    DataSource,
                    InitialCatalog,
                    PersistSecurityInfo,
                    UserID,
                    Password);
            }
        }
    }

    /// <summary>
    /// Member names are matched as text in the editor expressions above, and the members take
    /// implicit values 0 to 3 with Oracle first.
    /// </summary>
    public enum Database
    {
        Oracle,
        MySql,
        PostgreSql,
        SqlServer
    }

    /// <summary>
    /// Replaces the serialized Database choice with DatabaseType, whose only option is SqlServer.
    /// It inherits the base GetValue unchanged.
    /// </summary>
    [DataContract]
    public class ExcelConnectionString : ConnectionString
    {
        private ExcelDatabase databaseType = ExcelDatabase.SqlServer;

        /// <summary>
        /// Serialized at Order 0 under its own name, the same order the base Database member uses.
        /// </summary>
        [Security(
            ChangeBy = SecurityAttribute.UserLevel.SysAdmin,
            ViewBy = SecurityAttribute.UserLevel.Validation)]
        [DataMember(Order = 0, Name = "DatabaseType")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = ExcelDatabase.SqlServer,
            Label = "Database",
            HelpText = "Type of sql database to connect to.")]
        public ExcelDatabase DatabaseType
        {
            get { return this.databaseType; }
            set { this.databaseType = value; }
        }

        /// <summary>
        /// This field is separate from the base field, so the base SqlServer default does not
        /// apply. Database reads as Oracle, the enum's first member, until it is assigned.
        /// </summary>
        private Database database;

        /// <summary>
        /// Marked IgnoreDataMember and backed by the field above, not by the base property's
        /// storage.
        /// </summary>
        [IgnoreDataMember]
        public override Database Database
        {
            get { return this.database; }
            set { this.database = value; }
        }
    }

    public enum ExcelDatabase
    {
        SqlServer
    }
}
