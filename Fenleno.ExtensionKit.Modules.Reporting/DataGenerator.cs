/*
 * Builds a DataTableForExport from vault objects and column definitions. SetColumns first adds one
 * column for each definition whose name resolves and stores that column's settings under the same
 * name. AddRows then adds one row for each non-null object, filling each named column with the
 * definition's value text. Both passes number the definitions from 1 in list order, so an unnamed
 * DynamicValue gets the same name in the header and in its cells.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MFilesAPI;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Modules.Reporting.Config;
using Fenleno.ExtensionKit.Common.DataExport;

namespace Fenleno.ExtensionKit.Modules.Reporting;


public class DataGenerator
{
	// Returns a DataTable with added rows
	// Some columns with extra settings for word export
	public DataTableForExport GetData(Vault vault, IEnumerable<ObjVerEx> objects, IEnumerable<PropertyForExport> properties)
	{
		try
		{
			return GetDataTable( vault, objects, properties );
		}
		catch ( Exception e )
		{
			// Any failure reaches the caller as one exception that keeps the original as its inner
			// exception.
			throw new Exception( "Error getting data.", e );
		}
	}


	// Gets the data including the headers
	private static DataTableForExport GetDataTable(Vault vault, IEnumerable<ObjVerEx> objects ,IEnumerable<PropertyForExport> properties)
	{
		// A null vault yields a null table instead of an exception.
		if ( vault is null )
			return null;


        properties ??= Array.Empty<PropertyForExport>();
		PropertyForExport[] propArray = properties.ToArray();
		if ( propArray is null )
			propArray = Array.Empty<PropertyForExport>();


		DataTableForExport table = new DataTableForExport();
		// Columns must exist before rows, because AddRow writes cells by column name.
		SetColumns( vault, table, propArray );
		AddRows( objects, table, propArray );

		return table;
	}


	private static void SetColumns(Vault vault, DataTableForExport table, PropertyForExport[] props)
	{
		if ( table is null )
			return;

		if ( table.ColumnSettings is null )
			table.ColumnSettings = new Dictionary<string, ColumnSettings>();
		
		
		props ??= Array.Empty<PropertyForExport>();
		PropertyForExport[] propArray = props.ToArray();
		if ( propArray is null )
			propArray = Array.Empty<PropertyForExport>();
		props = propArray;

		
		// The counter advances even for null or unnamed definitions, so the third definition is
		// always numbered 3, matching the numbering in AddRow.
		int i = 1;
		foreach ( PropertyForExport property in props )
		{
			string name = property?.Name( vault, i );
			i++;
			
			if ( string.IsNullOrEmpty( name) )
				continue;
			
			DataColumn dataColumn = new DataColumn( name );
			
			// If two definitions resolve to the same name, DataColumnCollection.Add throws
			// DuplicateNameException, which GetData wraps.
			table.Columns.Add( dataColumn );

			table.ColumnSettings[name] = property.ToWordColumnSettings();
		}
	}


	private static void AddRows(IEnumerable<ObjVerEx> objects, DataTable table, PropertyForExport[] props)
	{
		if ( table is null )
			return;
		
		IEnumerable<ObjVerEx> objsInput = objects;
		// With no objects the table still has its columns but no rows.
		if ( objects is null )
			objsInput = new List<ObjVerEx>();
		
		foreach ( ObjVerEx obj in objsInput )
		{
			if ( obj is null )
				continue;

			DataRow row = AddRow( obj, table, props );
			
			if ( row is null )
				continue;
			
			table.Rows.Add( row );
		}
	}


	/// <summary>
	/// Names are resolved again against obj.Vault for each object. Example: with definitions
	/// [Property named "Title", DynamicValue without a custom name], the row gets row["Title"] set
	/// to the property text and row["DynamicValue 2"] set to the expanded template.
	/// </summary>
	private static DataRow AddRow(ObjVerEx obj, DataTable table, PropertyForExport[] props)
	{
		if ( obj is null || table is null )
			return null;
		
		PropertyForExport[] propArray = props;
		if ( props is null )
			propArray = Array.Empty<PropertyForExport>();
				props = propArray;

				
				PropertyForExport prop = null;
		int i = default;
		int j = 1;
		DataRow row = table.NewRow();

		while ( i < propArray.Length )
		{
			prop = props[i];

			// j follows the same numbering as SetColumns, so a DynamicValue cell lands in the
			// header created for it.
			string name = prop?.Name( obj.Vault, j );
			j++;

			// A definition whose name does not resolve is skipped, just as SetColumns skipped its
			// column, and a failed read stores null.
			if ( !string.IsNullOrEmpty( name ) )
				row[name] = prop.TryGetValue( obj );


			i++;
		}


		return row;
	}
}
