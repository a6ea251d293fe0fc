/*
 * Extends DataTable with string-keyed ColumnSettings and carries them through DataTable's custom
 * serialization. GetObjectData writes the table and then the dictionary under the name
 * "ColumnSettings". The serialization constructor rebuilds the table and then picks that entry
 * back out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting
{
    [Serializable]
    public class DataTableForExport : DataTable
    {
        private Dictionary<string, ColumnSettings> _columnSettings = new Dictionary<string, ColumnSettings>();
        public Dictionary<string, ColumnSettings> ColumnSettings
        {
            get { return _columnSettings; }
            set { _columnSettings = value; }
        }

        public DataTableForExport() { }

        public DataTableForExport(string tableName) : base(tableName) { }

        public DataTableForExport(string tableName, string tableNamespace) : base(tableName, tableNamespace) { }
        protected DataTableForExport(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
            // The entries are scanned rather than read with GetValue. This way a stream without
            // ColumnSettings keeps the empty dictionary from the field initializer instead of
            // throwing.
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
            // This key must match the name the deserialization constructor looks for.
            info.AddValue("ColumnSettings", _columnSettings, typeof(Dictionary<string, ColumnSettings>));
        }
    }
}
