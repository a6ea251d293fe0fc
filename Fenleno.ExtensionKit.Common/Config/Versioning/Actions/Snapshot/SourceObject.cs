/*
 * Source-object settings for a snapshot: an optional property on the source that will point at the
 * snapshots collection, and an optional list of properties to remove from the source. Both may be
 * empty, and their serialized names differ from the property names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Versioning.Actions.Snapshot
{
	[DataContract]
	public class SourceObject
	{
		/// <summary>
		/// Serialized as "CollectionRefProp", so renaming the C# property does not change the
		/// stored key; AllowEmpty means it may hold no property.
		/// </summary>
		[DataMember( Order = 3, Name = "CollectionRefProp" )]
		[MFPropertyDef( AllowEmpty = true )]
		[JsonConfEditor( Label = "Collection reference property", IsRequired = false, HelpText = "Property on source that will reference snapshots collection." )]
		public MFIdentifier CollectionRef { get; set; }


		/// <summary>
		/// May be missing from stored JSON and hence null, so it needs a null check before it is
		/// iterated.
		/// </summary>
		[DataMember( Order = 4, Name = "RemoveProperties", IsRequired = false )]
		[MFPropertyDef( AllowEmpty = true )]
		[JsonConfEditor(
			ChildName = "Property",
			IsRequired = false,
			Label = "Remove properties",
			HelpText = "Properties to remove from source."
		)]
		public List<MFIdentifier> RemoveFromSource { get; set; }
	}
}
