/*
 * Defines the three column sources and adds per-column layout options, shown in the editor only in
 * Advanced mode, on top of the base export property. ToWordColumnSettings copies these options
 * into a ColumnSettings, which the data generator stores under the column's resolved name.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.DataExport;
using JsonConfEditorAttribute = MFiles.VAF.Configuration.JsonConfEditorAttribute;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config;

public enum PropertyForExportType
{
	/// <summary>
	/// The ShowWhen expressions in BasePropertyForExport compare against these member names as
	/// text.
	/// </summary>
	StatusField,
	Property,
	DynamicValue
}


[DataContract]
[JsonConfEditor( NameMember = "CustomName" )]
public class PropertyForExport : BasePropertyForExport
{
	/// <summary>
	/// Copied unchanged into ColumnSettings.Style, and null when it is not set.
	/// </summary>
	[DataMember( Order = 101, Name = "Style" )]
	[JsonConfEditor( IsRequired = false, Label = "Style", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }" )]
	public string Style { get; set; }

	/// <summary>
	/// Both flags default to true in the initializer and in the editor, so column names appear bold
	/// unless turned off.
	/// </summary>
	[DataMember( Order = 102, Name = "ShowColumnName" )]
	[JsonConfEditor( IsRequired = false, Label = "Show column name", DefaultValue = true, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }" )]
	public bool ShowColumnName { get; set; } = true;

	[DataMember( Order = 102, Name = "ColumnNameBold" )]
	[JsonConfEditor( IsRequired = false, Label = "Bold column name", DefaultValue = true, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }" )]
	public bool ColumnNameBold { get; set; } = true;

	/// <summary>
	/// Builds a new ColumnSettings on each call, so changes to the result do not affect this
	/// configuration.
	/// </summary>
	public ColumnSettings ToWordColumnSettings()
	{
		return new ColumnSettings()
		{
			Style = this.Style,
			ShowName = this.ShowColumnName,
			NameBold = this.ColumnNameBold
		};
	}
}
