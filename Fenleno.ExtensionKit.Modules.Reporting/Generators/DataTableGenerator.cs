/*
 * Turns a set of vault objects into an exportable table. It adds one column per export property
 * with a non-empty name and stores that property's column settings under the same name. It then
 * adds one row per non-null object, with each cell holding the property's value for that object.
 * Columns must exist before rows are filled, because cells are addressed by column name. GetData
 * wraps any failure in a single exception that keeps the original as its inner exception.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Fenleno.ExtensionKit.Modules.Reporting.Config;
using Fenleno.ExtensionKit.Common.DataExport;

namespace Fenleno.ExtensionKit.Modules.Reporting.Generators
{
    public class DataTableGenerator
    {
        public DataTableForExport GetData(Vault vault, IEnumerable<ObjVerEx> objects, IEnumerable<PropertyForExport> properties)
        {
            try
            {
                return GetDataTable(vault, objects, properties);
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting data.", ex);
            }
        }

        private static DataTableForExport GetDataTable(Vault vault, IEnumerable<ObjVerEx> objects, IEnumerable<PropertyForExport> properties)
        {
            // A null vault yields null rather than an empty table, so callers must handle a null
            // result.
            if (vault == null) return null;
            var props = properties?.ToArray();
            if (props == null)
            {
                props = new PropertyForExport[0];
            }
            DataTableForExport table = new DataTableForExport();
            // Columns are created first because AddRow writes cells by column name, and each name
            // must already be a column.
            SetColumns(vault, table, props);
            AddRows(objects, table, props);
            return table;
        }

        private static void SetColumns(Vault vault, DataTableForExport table, PropertyForExport[] props)
        {
            if (table == null) return;
            if (table.ColumnSettings == null)
            {
                table.ColumnSettings = new Dictionary<string, ColumnSettings>();
            }
            props = props?.ToArray() ?? new PropertyForExport[0];

            var i = 0;
            PropertyForExport prop;
            while (i < props.Length)
            {
                prop = props[i];
                if (prop != null)
                {
                    // The name gets the 1-based position, so the third entry gets 3. On a
                    // duplicate name, the settings entry is overwritten, but Columns.Add throws a
                    // DuplicateNameException.
                    var name = prop.Name(vault, i + 1);
                    if (!string.IsNullOrEmpty(name))
                    {
                        DataColumn column = new DataColumn(name);
                        table.ColumnSettings[name] = prop.ToWordColumnSettings();
                        table.Columns.Add(column);
                    }
                }
                i++;
            }
        }

        private static void AddRows(IEnumerable<ObjVerEx> objects, DataTable table, PropertyForExport[] props)
        {
            if (table == null) return;
            // A null object list gives a table with columns and no rows.
            foreach (ObjVerEx obj in objects ?? new List<ObjVerEx>())
            {
                if (obj != null)
                {
                    DataRow row = AddRow(obj, table, props);
                    if (row != null)
                        table.Rows.Add(row);
                }
            }
        }

        private static DataRow AddRow(ObjVerEx obj, DataTable table, PropertyForExport[] props)
        {
            if (obj == null || table == null) return null;
            // NewRow builds a row with the table's schema but does not attach it; AddRows attaches
            // it to the table.
            DataRow row = table.NewRow();
            props = props?.ToArray() ?? new PropertyForExport[0];

            var i = 0;
            while (i < props.Length)
            {
                PropertyForExport prop = props[i];
                if (prop != null)
                {
                    // The name is recomputed with the same 1-based index, here from the object's
                    // vault, so the cell goes to the column SetColumns made for this property.
                    var name = prop.Name(obj.Vault, i + 1);
                    if (!string.IsNullOrEmpty(name))
                        row[name] = prop.TryGetValue(obj);
                }
                i++;
            }
            return row;
        }
    }
}
