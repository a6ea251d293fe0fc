using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.DataExport
{
    /// <summary>
    /// Serializable plus the protected serialization constructor and GetObjectData below let this
    /// table, with its ColumnSettings dictionary, round-trip through binary serialization.
    /// </summary>
    [Serializable]
    public class DataTableForExport : DataTable
    {
        /// <summary>
        /// Per-column export settings keyed by column name; starts empty so lookups never hit a
        /// null dictionary unless the setter assigns null.
        /// </summary>
        Dictionary<string, ColumnSettings> _columnSettings = new Dictionary<string, ColumnSettings>();
        public Dictionary<string, ColumnSettings> ColumnSettings
        {
            get { return _columnSettings; }
            // Replaces the whole dictionary reference, so settings added earlier to the old
            // dictionary are dropped.
            set { _columnSettings = value; }
        }
        public DataTableForExport()
        {
        }

        // Summary:
        //     Initializes a new instance of the System.Data.DataTable class with the specified
        //     table name.
        //
        // Parameters:
        //   tableName:
        //     The name to give the table. If null or an empty string (""), the name is set
        //     to the default name.
        public DataTableForExport(string tableName) : base(tableName)
        {
        }
        //
        // Summary:
        //     Initializes a new instance of the System.Data.DataTable class with the specified
        //     table name and namespace.
        //
        // Parameters:
        //   tableName:
        //     The name to give the table. If null or an empty string (""), the name is set
        //     to the default name.
        //
        //   tableNamespace:
        //     The namespace for the System.Data.DataTable.
        public DataTableForExport(string tableName, string tableNamespace) : base(tableName, tableNamespace)
        {
        }

        //
        // Summary:
        //     Initializes a new instance of the System.Data.DataTable class with the System.Runtime.Serialization.SerializationInfo
        //     and the context.
        //
        // Parameters:
        //   serializationInfo:
        //     A System.Runtime.Serialization.SerializationInfo object that contains information
        //     about the System.Data.DataTable.
        //
        //   streamingContext:
        //     The System.Runtime.Serialization.StreamingContext for the System.Data.DataTable.
        protected DataTableForExport(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
            foreach (SerializationEntry entry in serializationInfo)
            {
                if (entry.Name == "ColumnSettings")
                {
                    _columnSettings = (Dictionary<string, ColumnSettings>)entry.Value;
                }
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ColumnSettings", _columnSettings, typeof(Dictionary<string, ColumnSettings>));
        }
    }
}
