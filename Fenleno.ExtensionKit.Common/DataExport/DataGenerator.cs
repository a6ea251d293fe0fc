/*
 * Builds a DataTableForExport from vault objects and a list of export properties, with one column
 * per property that yields a non-empty name and one row per non-null object. GetData is the entry
 * point and passes the work to GetDataTable. GetDataTable sets up columns and their style settings
 * first, then fills rows, so each row finds its columns already present. Both steps number the
 * included properties the same way and pass that running count to Name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MFilesAPI;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Common.DataExport
{
    public class DataGenerator
    {
        public DataTableForExport GetData<TP>(Vault vault, IEnumerable<ObjVerEx> objects, IEnumerable<TP> properties)
            where TP : Config.DataExport.PropertyForExport
        {
            try
            {
                return GetDataTable(vault, objects, properties);
            }
            catch (Exception ex)
            {
                // Any failure while building surfaces as a plain Exception with the original cause
                // kept as its inner exception. One such failure is a duplicate column name, which
                // Columns.Add rejects.
                throw new Exception("Error getting data.", ex);
            }
        }

        private static DataTableForExport GetDataTable<TP>(Vault vault, IEnumerable<ObjVerEx> objects, IEnumerable<TP> properties)
            where TP : Config.DataExport.PropertyForExport
        {
            // A missing vault gives null rather than an empty table, and this case throws nothing
            // for GetData to wrap.
            if (vault == null)
                return null;

            var props = properties != null ? properties.ToArray() : Array.Empty<TP>();
            DataTableForExport table;

            table = new DataTableForExport();

            SetColumns(vault, table, props);
            AddRows(objects, table, props);

            return table;
        }

        private static void SetColumns<TP>(Vault vault, DataTableForExport table, TP[] props)
            where TP : Config.DataExport.PropertyForExport
        {
            if (table == null)
                return;

            if (table.ColumnSettings == null)
                table.ColumnSettings = new Dictionary<string, ColumnSettings>();

            props = props?.ToArray() ?? Array.Empty<TP>();

            // Counts only the columns actually added, so Name receives the position the column
            // will take. For example, with three properties where the second has an empty name,
            // Name is called with 1, 2, then 2.
            var cols = 1;
            for (int i = 0; i < props.Length; i++)
            {
                var p = props[i];
                var name = (p as Config.DataExport.PropertyForExport)?.Name(vault, cols);
                if (string.IsNullOrEmpty(name))
                    continue;
                var col = new DataColumn(name);
                if (p is Config.DataExport.PropertyForExportWithStyle pf)
                {
                    // Only properties that carry style get an entry, keyed by column name, so
                    // ColumnSettings can hold fewer entries than Columns.
                    table.ColumnSettings[name] = pf.ToWordColumnSettings();
                }
                table.Columns.Add(col);
                cols++;
            }
        }

        private static void AddRows<TP>(IEnumerable<ObjVerEx> objects, DataTable table, TP[] props) where TP : Config.DataExport.PropertyForExport
        {
            if (table == null)
                return;

            // A null object list gives a table with columns but no rows, and null entries in the
            // list are skipped.
            foreach (var o in objects ?? new List<ObjVerEx>())
            {
                if (o == null)
                    continue;
                var row = AddRow(o, table, props);
                if (row != null)
                    table.Rows.Add(row);
            }
        }

        private static DataRow AddRow<TP>(ObjVerEx obj, DataTable table, TP[] props) where TP : Config.DataExport.PropertyForExport
        {
            if (obj == null || table == null)
                return null;

            props = props?.ToArray() ?? Array.Empty<TP>();

            var row = table.NewRow();
            var cols = 1;
            foreach (var a in props)
            {
                // Names are worked out again for each object, using that object's vault, and
                // counted as SetColumns counts them. A property whose name is empty has no column.
                var name = (a as Config.DataExport.PropertyForExport)?.Name(obj.Vault, cols);
                if (string.IsNullOrEmpty(name))
                    continue;
                // Indexing by name needs a column of that name to exist already, otherwise DataRow
                // throws ArgumentException.
                row[name] = a.TryGetValue(obj);
                cols++;
            }

            return row;
        }
    }
}
