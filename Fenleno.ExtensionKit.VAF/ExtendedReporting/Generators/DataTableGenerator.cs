/*
 * Builds a DataTableForExport from vault objects, with one column per configured export property
 * and one row per object. GetData wraps failures in one exception. GetDataTable first creates
 * columns from property names resolved through the vault, then fills rows by resolving each
 * property's name again per object and reading its value. Cells are matched to columns only by
 * name, so both passes must resolve the same names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting;
using Vault = MFilesAPI.Vault;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.Generators
{
    public class DataTableGenerator
    {
        public DataTableForExport GetData
        (
            Vault vault,
            IEnumerable<ObjVerEx> objects,
            IEnumerable<PropertyForExport> properties
        )
        {
            try
            {
                return GetDataTable(vault, objects, properties);
            }
            catch (Exception e)
            {
                throw new Exception("Error getting data.", e);
            }
        }

        private static DataTableForExport GetDataTable
        (
            Vault vault,
            IEnumerable<ObjVerEx> objects,
            IEnumerable<PropertyForExport> properties
        )
        {
            if (vault == null)
            {
                return null;
            }
            // Null properties become an empty array, which gives a table with no columns. The same
            // array feeds both passes, so column order follows property order.
            var propertyDefsToGet = (properties == null ? null : properties.ToArray()) ?? new PropertyForExport[0];
            var output = new DataTableForExport();
            
            SetColumns(vault, output, propertyDefsToGet);
            AddRows(objects, output, propertyDefsToGet);
            
            return output;
        }

        private static void SetColumns
        (
            Vault vault,
            DataTableForExport table,
            PropertyForExport[] props
        )
        {
            if (table == null)
            {
                return;
            }
            if (table.ColumnSettings == null)
            {
                table.ColumnSettings = new Dictionary<string, ColumnSettings>();
            }
            props = props == null ? new PropertyForExport[0] : props.ToArray();
            
            for (var i = 0; i < props.Length; i++)
            {
                var pd = props[i];
                if (pd != null)
                {
                    // Properties whose name resolves empty get no column. If two properties share
                    // a name, the later one overwrites the ColumnSettings entry and Columns.Add
                    // throws DuplicateNameException, which GetData wraps.
                    var name = pd.Name(vault);
                    if (!string.IsNullOrEmpty(name))
                    {
                        /* Create column. */
                        var column = new DataColumn(name);
                        
                        /* Add settings */
                        table.ColumnSettings[name] = pd.ToWordColumnSettings();
                        
                        /* Add column to table. */
                        table.Columns.Add(column);
                    }
                }
            }
        }

        private static void AddRows
        (
            IEnumerable<ObjVerEx> objects,
            DataTable table,
            PropertyForExport[] props
        )
        {
            if (table == null)
            {
                return;
            }

            // A null object sequence yields a table with columns but no rows, and null entries are
            // skipped.
            var objs = objects ?? new List<ObjVerEx>();
            foreach (var obj in objs)
            {
                if (obj != null)
                {
                    /* Add the row and add the row to the table if we have one. */
                    var row = AddRow(obj, table, props);
                    // AddRow returns null only for a null object or table, and both are excluded
                    // here, so every non-null object gets a row.
                    if (row != null)
                    {
                        table.Rows.Add(row);
                    }   
                }
            }
        }

        private static DataRow AddRow
        (
            ObjVerEx obj,
            DataTable table,
            PropertyForExport[] props
        )
        {
            if (obj == null || table == null)
            {
                return null;
            }
            
            /* Create the new row. */
            var output = table.NewRow();
            
            /* Get a array of all columns. */
            props = props == null ? new PropertyForExport[0] : props.ToArray();

            /* Add the property values for each column. */
            for (var i = 0; i < props.Length; i++)
            {
                var pd = props[i];
                // The name is resolved with the object's vault, not the vault used for the
                // columns. A name with no matching column makes the indexer throw
                // ArgumentException.
                var column = pd == null ? null : pd.Name(obj.Vault);
                if (!string.IsNullOrEmpty(column))
                {
                    output[column] = pd.TryGetValue(obj);
                }
            }
            
            /* Return the new row. */
            return output;
        }
    }
}
