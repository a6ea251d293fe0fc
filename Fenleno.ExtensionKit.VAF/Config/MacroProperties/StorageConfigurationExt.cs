/*
 * Overrides the storage type, connection string and table of StorageConfiguration only to add
 * serialization names, order and editor metadata, with SQL Server as the default type. Every
 * accessor forwards to the base member, so the values live in the base class.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.VaultTranslate.Framework;

namespace Fenleno.ExtensionKit.VAF.Config.MacroProperties
{
    [DataContract]
    public class StorageConfigurationExt : StorageConfiguration
    {
        /// <summary>
        /// Ordering starts at 2 in this class, leaving Order 1 unused here.
        /// </summary>
        [DataMember(Order = 2, Name = "Type")]
        [JsonConfEditor(Label = "Type", HelpText = "Storage type.", DefaultValue = StorageType.SqlServer)]
        public override StorageType Type
        {
            get => base.Type;
            set => base.Type = value;
        }
        /// <summary>
        /// The editor label is the property name, and the help text shows bracketed placeholders
        /// for a SQL Server connection string.
        /// </summary>
        [DataMember(Order = 3, Name = "ConnectionString")]
        [JsonConfEditor(Label = "ConnectionString", HelpText = "Connection string to database to use for storage. \nExample: Data Source=[SERVER_NAME];Initial Catalog=[DATABASE_NAME];Persist Security Info=True;User ID=[USER];Password=[PASS]")]
        public override string ConnectionString
        {
            get => base.ConnectionString;
            set => base.ConnectionString = value;
        }
        /// <summary>
        /// Name of the table that receives translations; reads and writes go to the base property.
        /// </summary>
        [DataMember(Order = 4, Name = "Table")]
        [JsonConfEditor(Label = "Table", HelpText = @"Table to store translations into.")]
        public override string Table
        {
            get => base.Table;
            set => base.Table = value;
        }
    }
}
