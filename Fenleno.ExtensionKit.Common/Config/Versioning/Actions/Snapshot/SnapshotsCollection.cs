/*
 * Snapshot-collection settings that override object creation to make the new object in the same
 * vault as the source object. The type comes from the configured Type when present, otherwise from
 * the source, and the result is returned as a refreshed handle to the first version of the new
 * object.
 */
using MFilesAPI;
using MFiles.VAF.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Common.Config.Versioning.Actions.Snapshot
{
	/// <summary>
	/// Snapshots collection settings
	/// </summary>
	[DataContract]
	public class SnapshotsCollection : ObjectSetter
	{
		protected override ObjVerEx CreateObject( ObjVerEx source, MFPropertyValuesBuilder props, bool checkIn )
		{
			// A configured type wins; when Type is null the source object's type is used instead.
			int? targetType = Type ?? source.Type;

			int objId =
				source.Vault.ObjectOperations.CreateNewObjectExQuick(
					targetType.GetValueOrDefault(),
					props.Values,
					null,
					false,
					checkIn
				);

			// The handle is built for version 1 because the object has only just been created, and
			// Refresh then loads its current state from the vault before it is returned.
			ObjVerEx targetObject = new ObjVerEx(
					source.Vault,
					targetType.GetValueOrDefault(),
					objId,
					1
				);
			targetObject.Refresh();

			return targetObject;
		}
	}
}
