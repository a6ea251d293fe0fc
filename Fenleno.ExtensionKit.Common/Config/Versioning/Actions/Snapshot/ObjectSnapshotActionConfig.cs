/*
 * Data contract for the settings of a snapshot action, made up of the collection to create, the
 * snapshot object and optional source-object settings. Each member carries an explicit serialized
 * name and order, and the editor attributes mark the first two as required and the source settings
 * as optional.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using MFiles.VAF.Extensions;
using MFilesAPI;
using Fenleno.VAF.Helpers.Core;
using Fenleno.ExtensionKit.Common.Config.Versioning.Common;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Common.Config.Versioning.Actions.Snapshot
{
	[DataContract]
	public class ObjectSnapshotActionConfig
	{
		[DataMember( Order = 1, Name = "SnapshotsCollection" )]
		[JsonConfEditor(
			Label = "Snapshot collection",
			IsRequired = true,
			HelpText = "Snapshots collection settings."
		)]
		public SnapshotsCollection SnapshotsCollection { get; set; }


		[DataMember( Order = 2, Name = "SnapshotObject" )]
		[JsonConfEditor(
			Label = "Snapshot object",
			IsRequired = true,
			HelpText = "Snapshot object settings."
		)]
		public SnapshotObject SnapshotObject { get; set; }


		/// <summary>
		/// May be left out of the configuration, so code reading it must allow for null.
		/// </summary>
		[DataMember( Order = 3, Name = "SourceObject" )]
		[JsonConfEditor(
			Label = "Source object",
			IsRequired = false,
			HelpText = "Source object settings."
		)]
		public SourceObject SourceObject { get; set; }
	}
}
