/*
 * Describes one exported column taken from configuration, where Type chooses whether a status
 * field, a vault property or a placeholder template supplies both the header name and the cell
 * text. The ShowWhen expressions make the editor show only the field that matches the chosen Type,
 * and CustomName only in Advanced mode. Name prefers a non-blank CustomName and otherwise asks
 * GetName through TryGetName. TryGetValue and GetValue read one object's cell text in the same
 * three ways. The try methods turn every exception into null, so callers see a missing name or
 * value rather than a failure.
 */
using System;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using ConfigurationMode = Fenleno.ExtensionKit.Common.Config.Common.ConfigurationMode;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config;

[DataContract]
[JsonConfEditor( NameMember = "CustomName" )]
public class BasePropertyForExport
{
	/// <summary>
	/// Simple is the default, and switching to Advanced reveals CustomName in the editor.
	/// </summary>
	[DataMember( Order = 0, Name = "Mode" )]
	[JsonConfEditor( DefaultValue = ConfigurationMode.Simple, IsRequired = false )]

	public ConfigurationMode Mode { get; set; }

	[DataMember( Order = 1, Name = "PropertyForExportType" )]
	[JsonConfEditor( IsRequired = true, Label = "Type" )]
	public PropertyForExportType? Type { get; set; }

	/// <summary>
	/// Shown only while the sibling PropertyForExportType entry equals 'StatusField'; Property and
	/// DynamicValue use the same pattern with their own values.
	/// </summary>
	[DataMember( Order = 2, Name = "StatusField" )]
	[JsonConfEditor( IsRequired = false, Label = "Status field", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'PropertyForExportType' && .value == 'StatusField' } }" )]
	public StatusField StatusField { get; set; }

	[MFPropertyDef( AllowEmpty = true )]
	[DataMember( Order = 3, Name = "Property" )]
	[JsonConfEditor( IsRequired = false, Label = "Property", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'PropertyForExportType' && .value == 'Property' } }" )]
	public MFIdentifier Property { get; set; }

	[DataMember( Order = 4, Name = "DynamicValue" )]
	[JsonConfEditor( Label = "Dynamic value", IsRequired = false, TypeEditor = "placeholderText", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'PropertyForExportType' && .value == 'DynamicValue' } }",
		HelpText = "If a Custom name is not set for the dynamic value, it will be automatically incremented as 'DynamicValue' followed by a number (DynamicValue 1, DynamicValue 2, etc.). \nYou can set a Custom name by changing the Mode to Advanced." )]

	public string DynamicValue { get; set; }

	[DataMember( Order = 5, Name = "IsTitle" )]
	[JsonConfEditor( IsRequired = false, Label = "Is title", DefaultValue = false )]

	public bool IsTitle { get; set; }
	
	[DataMember( Order = 6, Name = "CustomName" )]
	[JsonConfEditor( IsRequired = false, Label = "Custom name", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }" )]
	public string CustomName { get; set; }
	
	/// <summary>
	/// A CustomName that is only whitespace falls through to the derived name, so it never becomes
	/// a column name.
	/// </summary>
	public string Name(Vault vault, int index)
	{
		if ( !string.IsNullOrWhiteSpace(CustomName) )
			return CustomName;
		
		return TryGetName( vault, index );
	}


	/// <summary>
	/// Any exception from GetName, including an unset or unknown Type, becomes null, which column
	/// builders treat as no column.
	/// </summary>
	public string TryGetName(Vault vault, int index)
	{
		try
		{
			return GetName( vault, index );
		}
		catch (Exception)
		{
			return null;
		}
	}


	/// <summary>
	/// Example: a DynamicValue entry at index 3 gives "DynamicValue 3", while a Property entry
	/// returns the vault's display name for the property definition with that ID.
	/// </summary>
	public string GetName(Vault vault, int index)
	{
		switch ( Type )
		{
			case PropertyForExportType.StatusField:
				return StatusField?.ToString();

			case PropertyForExportType.Property:
				// A property identifier that is not resolved to an ID, or a missing vault, gives
				// no name instead of a lookup.
				if ( Property is null || !Property.IsIDAvailable || vault is null)
					return null;

				VaultPropertyDefOperations propertyDefOps = vault.PropertyDefOperations;
				if ( propertyDefOps is null )
					return null;

				PropertyDef propertyDef = propertyDefOps.GetPropertyDef( Property.ID );
				if ( propertyDef is null )
					return null;

				return propertyDef.Name;

			case PropertyForExportType.DynamicValue:
				return $"DynamicValue {index.ToString()}";

			// Only direct GetName callers see this exception; TryGetName and TryGetValue reduce it
			// to null.
			case null:
				throw new ArgumentNullException( nameof( Type ), "Property for export type not set in config." );

			default:
				throw new ArgumentOutOfRangeException("Type","Invalid property for export type set in config.");
		}
	}

	/// <summary>
	/// Any failure while reading the value becomes null, so one bad object does not stop an export.
	/// </summary>
	public string TryGetValue( ObjVerEx obj )
	{
		try
		{
			return GetValue( obj );
		}
		catch ( Exception )
		{
			return null;
		}
	}

	public string GetValue(ObjVerEx obj)
	{
		switch (Type)
		{
			case PropertyForExportType.StatusField:
				StatusField statusField = StatusField;
				if ( statusField is null )
					return null;

				// The status field computes its own value from the object; a null result stays
				// null rather than becoming an empty string.
				object value = statusField.GetValue( obj );
				if ( value is null )
					return null;

				return value.ToString();

			case PropertyForExportType.Property:
				if ( Property is null || !Property.IsIDAvailable || obj is null )
					return null;

				// Returns the property's value as display text, not the typed value.
				return obj.GetPropertyText(Property);

			case PropertyForExportType.DynamicValue:
				// The DynamicValue text is a template whose placeholders are filled from this
				// object.
				return obj.ExpandPlaceholderText( DynamicValue, true );

			case null:
				throw new ArgumentNullException( nameof( Type ), "Property for export type not set in config." );

			default:
				throw new ArgumentOutOfRangeException("Type","Invalid property for export type set in config.");
		}
	}
}
