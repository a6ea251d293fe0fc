/*
 * Snapshot object settings whose object type and class are overridden so that both are hidden in
 * the configuration editor and may be left empty. Each override only stores and returns its own
 * private field, while the serialization and editor attributes fix the keys "Type" and "Class" at
 * orders 0 and 1.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Common.Config.Versioning.Actions.Snapshot
{
	/// <summary>
	/// Basic snapshot object settings
	/// </summary>
	[DataContract]
	public class SnapshotObject : ObjectSetter
	{
		private MFIdentifier _type;
		private MFIdentifier _class;

		/// <summary>
		/// Hidden with AllowEmpty set, so a saved configuration can carry no type at all and
		/// consumers must handle an empty identifier.
		/// </summary>
		[DataMember( Order = 0, Name = "Type" )]
		[MFObjType( AllowEmpty = true )]
		[JsonConfEditor( Hidden = true, Label = "Object type", IsRequired = false, HelpText = "Object type." )]
		public override MFIdentifier Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		[DataMember( Order = 1, Name = "Class" )]
		[MFClass( AllowEmpty = true )]
		[JsonConfEditor( Hidden = true, Label = "Class", IsRequired = false, HelpText = "Object class." )]
		public override MFIdentifier Class
		{
			get
			{
				return _class;
			}
			set
			{
				_class = value;
			}
		}
	}
}
