using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Fenleno.Common.Sql;
using Fenleno.ExcelIntegration.Sql.Configuration;

namespace Fenleno.ExcelIntegration.Sql;

public static class DataTableExtensions
{
    public static DataTable MapData(
        this DataTable data,
        IEnumerable<ColumnMapping> columnMappings,
        bool throwOnError,
        bool skipEmptyRows)
    {
        // The mappings are read into a list once, so the sequence is enumerated only a single
        // time. A null sequence gives a null result, not an empty table.
        var mappings = columnMappings?.ToList();
        if (mappings is null) return null;

        var filteredData = FilterData(data, mappings);
        if (filteredData is null) return null;

        // Blank rows are dropped before conversion, so they never reach the converters and cannot
        // fail a typed conversion.
        if (skipEmptyRows)
        {
            filteredData = RemoveEmptyRows(filteredData);
        }

        return RemapFilteredData(filteredData, mappings, throwOnError);
    }

    /// <summary>
    /// Remaps filtered data based on column mappings, converting value types.
    /// Only processes rows from 0 to data.Rows.Count - 1.
    /// </summary>
    /// <param name="data">The data to remap.</param>
    /// <param name="mappings">The column mappings to use.</param>
    /// <param name="throwOnError">Whether to throw on conversion errors.</param>
    /// <returns>The remapped DataTable.</returns>
    private static DataTable RemapFilteredData(DataTable data, List<ColumnMapping> mappings, bool throwOnError)
    {
        for (var i = 0; i < data?.Rows.Count; i++)
        {
            var row = data.Rows[i];
            if (row is null) continue;

            for (var x = 0; x < row.ItemArray.Length; x++)
            {
                // FilterData renamed the columns to their database names, so the mapping is found by that name.
                var columnMapping = mappings.FirstOrDefault(m => m?.DatabaseColumn?.Name == data.Columns[x].ColumnName);
                if (columnMapping?.DatabaseColumn is null) continue;

                var value = row[x];

                // With throwOnError set, the first bad value ends the whole mapping. Otherwise
                // TryConvertToType's result is written back instead.
                object convertedValue = throwOnError
                    ? value.ConvertToType(columnMapping.DatabaseColumn.Type)
                    : value.TryConvertToType(columnMapping.DatabaseColumn.Type);

                var targetRow = data.Rows[i];
                // Values are overwritten in place in the filtered copy, column by column.
                targetRow?.SetField(x, convertedValue);
            }
        }


        return data;
    }

    /// <summary>
    /// Filters data to contain only columns defined in mappings, with proper column naming.
    /// Doesn't perform conversions.
    /// </summary>
    /// <param name="data">The data to filter.</param>
    /// <param name="mappings">The column mappings to use for filtering.</param>
    /// <returns>A filtered DataTable with mapped column names.</returns>
    private static DataTable FilterData(DataTable data, List<ColumnMapping> mappings)
    {
        // Works on a copy made through a DataView, so removing and renaming columns never touches
        // the caller's table.
        var output = new DataView(data).ToTable();
        var columnCount = data?.Columns.Count ?? 1;

        // Remove columns not defined in mappings (iterate backwards to avoid index shifting issues)
        for (var c = columnCount - 1; c >= 0; c--)
        {
            var column = data?.Columns[c];
            // Looked up on the source column, before any renaming, so the match uses the original
            // column.
            var hasMapping = mappings.TryGetMappingForColumn(column, out var columnMapping);

            // Going from the last column down keeps each lower index pointing at the same column
            // in both the source and the output, so index c is valid in both.
            if (!hasMapping)
            {
                // Remove columns that don't have mappings
                output.Columns.RemoveAt(c);
            }
            else if (output.Columns.Count > c)
            {
                // Rename columns to match database names
                var outputColumn = output.Columns[c];
                if (outputColumn is not null && columnMapping?.DatabaseColumn is not null)
                {
                    outputColumn.ColumnName = columnMapping.DatabaseColumn.Name;
                }
            }
        }

        return output;
    }

    /// <summary>
    /// Removes rows that contain only empty or whitespace values from the DataTable.
    /// This helps clean up data from Excel files and other sources where empty rows may be present.
    /// </summary>
    /// <param name="data">The DataTable containing the data to process.</param>
    /// <returns>The DataTable with empty rows removed.</returns>
    private static DataTable RemoveEmptyRows(DataTable data)
    {
        // Iterate backwards to safely remove rows without affecting indices
        for (var i = data.Rows.Count - 1; i >= 0; i--)
        {
            var row = data.Rows[i];

            // Check if the row is null or if all values in the row are empty/whitespace
            if (row is null || row.ItemArray.All(item => item is null || string.IsNullOrWhiteSpace(item.ToString())))
            {
                data.Rows.Remove(row);
            }
        }

        return data;
    }
}
