/*
 * Re-exposes storage type, connection string and table name of the inherited storage configuration
 * with data-contract and editor attributes. Each gets a fixed serialized name, an order from 2 to
 * 4, and an editor label and help text. Getters and setters only forward to the base class, which
 * keeps the values.
 */
namespace Fenleno.ExtensionKit.Modules.AutoProperties.Config
{
    using System.Runtime.Serialization;

    using MFiles.VAF.Configuration;

    using Fenleno.VaultTranslate.Framework;

    /// <summary>
    /// Extended translation storage configuration.
    /// </summary>
    [DataContract]
    public class StorageConfigurationExt : StorageConfiguration
    {
        /// <summary>
        /// Gets or sets translation storage type.
        /// </summary>
        [DataMember(Order = 2, Name = "Type"), JsonConfEditor(Label = "Type", HelpText = "Storage type.", DefaultValue = default(StorageType))]
        public override StorageType Type
        {
            get
            {
                // Reading through base keeps this override and code using the base
                // StorageConfiguration type in agreement.
                return base.Type;
            }

            set
            {
                // On deserialization the data-contract serializer sets the value through this
                // setter, so it lands in the base class.
                base.Type = value;
            }
        }

        /// <summary>
        /// Gets translation storage connection string.
        /// </summary>
        [DataMember(Order = 3, Name = "ConnectionString"), JsonConfEditor(Label = "ConnectionString", HelpText = "Connection string to database to use for storage. \nExample: Data Source=[SERVER_NAME];Initial Catalog=[DATABASE_NAME];Persist Security Info=True;User ID=[USER];Password=[PASS]")]
        public override string ConnectionString
        {
            get
            {
                return base.ConnectionString;
            }

            set
            {
                // The setter does no validation: a null or malformed string, or one that differs
                // from the help text's example format, is stored unchanged.
                base.ConnectionString = value;
            }
        }

        /// <summary>
        /// Gets translation storage table name.
        /// </summary>
        [DataMember(Order = 4, Name = "Table"), JsonConfEditor(Label = "Table", HelpText = "Table to store translations into.")]
        public override string Table
        {
            get
            {
                return base.Table;
            }

            set
            {
                // The table name is forwarded as is, with no quoting or checks in this override.
                base.Table = value;
            }
        }
    }
}
