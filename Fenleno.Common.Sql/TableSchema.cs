using System;
using System.Collections.Generic;
using System.Data;

namespace Fenleno.Common.Sql;

/// <summary>
/// Contains information about a table data schema.
/// </summary>
public sealed class TableSchema
{
    /// <summary>
    /// The name of the table, without schema.
    /// </summary>
    public string TableName { get; }

    /// <summary>
    /// The columns in the tables.
    /// </summary>
    public IEnumerable<TableColumnSchema> Columns { get; }

    /// <summary>
    /// Constructs a new <see cref="TableSchema"/> object.
    /// </summary>
    public TableSchema(DataTable schema)
    {
        // A null schema table throws ArgumentNullException; a schema with no rows gives an empty
        // column list.
        var table = schema?.TableName ?? throw new ArgumentNullException(nameof(schema));
        TableName = table;

        var columns = new List<TableColumnSchema>();
        for (var i = 0; i < schema.Rows.Count; i++)
        {
            try
            {
                var item = schema.Rows[i];
                columns.Add(new TableColumnSchema(item, schema.Columns));
            }
            catch (Exception e)
            {
                // Wraps the failure with the row index so the faulty column can be found; the
                // first failure stops the whole build.
                throw new InvalidOperationException(string.Format("Error converting column at index [{0}]", i), e);
            }
        }

        Columns = columns;
    }
}
