/*
 * Top-level export configuration: ObjectsForExport holds the search conditions that find the
 * objects, and PropertiesForExport lists the columns, in order, to read from each object. Both
 * properties start as empty instances when the object is constructed.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Target;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config
{
	[DataContract]
    public class ExportData
    {
		[DataMember( Order = 100, Name = "ObjectsForExport" )]
		[JsonConfEditor( Hidden = false, Label = "Objects to export", HelpText = "Search conditions for finding objects to export.")]
		public TargetObject ObjectsForExport { get; set; } = new TargetObject();


		[DataMember( Order = 101, Name = "Properties" )]
		[JsonConfEditor( IsRequired = false, Label = "Properties to export", HelpText = "Property values and status fields to include in export.", ChildName = "Property" )]
		public IEnumerable<PropertyForExport> PropertiesForExport { get; set; } = new List<PropertyForExport>();
	}
}
