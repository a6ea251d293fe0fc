/*
 * A DataTable that also carries per-column settings keyed by column name, and keeps them through
 * binary serialization together with the table's data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Data;

namespace Fenleno.ExtensionKit.Modules.Reporting;

[Serializable]
public class DataTableForExport : DataTable
{
	public DataTableForExport() : base() { }
	public DataTableForExport(string tableName) : base(tableName) { }
	public DataTableForExport(string tableName, string tableNamespace) : base(tableName, tableNamespace) { }
	protected DataTableForExport(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
	{
		// Entries are scanned by name; with no "ColumnSettings" entry the property keeps the empty
		// dictionary from its initializer.
		foreach (SerializationEntry entry in serializationInfo)
		{
			if (entry.Name == "ColumnSettings")
				ColumnSettings = (Dictionary<string, ColumnSettings>)entry.Value;
		}
	}

	public override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData(info, context);
		// The entry name must match the one the deserializing constructor checks, or the settings
		// are lost on a round trip.
		info.AddValue("ColumnSettings", ColumnSettings, typeof(Dictionary<string, ColumnSettings>));
	}


	/// <summary>
	/// Starts empty so callers can add entries without a null check.
	/// </summary>
	public Dictionary<string, ColumnSettings> ColumnSettings { get; set; } = new Dictionary<string, ColumnSettings>();
}
