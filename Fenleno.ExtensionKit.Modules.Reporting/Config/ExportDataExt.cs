// The table data of an advanced report's paragraph content (WordTableFormatExt.ExportTableData),
// read by AdvancedWordDataConverter: like ExportData<T>, the
// objects to list and the properties to show, but the objects are found with SearchExt searches, which can refer to
// the paragraph's object (parent), the source object and the vault search object.
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.DataExport;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config
{
	[DataContract]
	public class ExportDataExt
	{
		[DataMember(Order = 100, Name = "ObjectsForExport")]
		[JsonConfEditor(IsRequired = false, Label = "Objects", ChildName = "Search",
			HelpText = "Search conditions for finding objects to export; they can refer to the paragraph object.")]
		public IEnumerable<SearchExt> ObjectsForExport { get; set; } = new List<SearchExt>();

		[DataMember(Order = 101, Name = "Properties")]
		[JsonConfEditor(IsRequired = false, Label = "Properties", ChildName = "Property",
			HelpText = "Property values and status fields to include in export.")]
		public IEnumerable<PropertyForExportWithStyle> PropertiesForExport { get; set; } = new List<PropertyForExportWithStyle>();
	}
}
