/*
 * Holds the serializable settings for a storage back end (type, connection string and table name)
 * with value equality over all three. Type starts as StorageType.None and the strings start empty.
 * Equals, GetHashCode and the operators agree, so instances compare by content and can serve as
 * dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.VaultTranslate.Framework
{
	[DataContract]
	public class StorageConfiguration : IEquatable<StorageConfiguration>
	{
		#region Properties

		[DataMember(Order = 1, Name = "Type")]
		public virtual StorageType Type { get; set; } = StorageType.None;

		[DataMember(Order = 2, Name = "ConnectionString")]
		public virtual string ConnectionString { get; set; } = "";

		[DataMember(Order = 3, Name = "Table")]
		public virtual string Table { get; set; } = "";

		#endregion // Properties

		public override bool Equals(object obj)
		{
			return this.Equals(obj as StorageConfiguration);
		}

		public bool Equals(StorageConfiguration other)
		{
			// The strings are compared ordinally and case-sensitively, so table names that differ
			// only in letter case give unequal configurations.
			return other != null &&
				   this.Type == other.Type &&
				   this.ConnectionString == other.ConnectionString &&
				   this.Table == other.Table;
		}

		public override int GetHashCode()
		{
			var hashCode = 189967664;
			hashCode = hashCode * -1521134295 + this.Type.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.ConnectionString);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Table);
			return hashCode;
		}

		public static bool operator ==(StorageConfiguration left, StorageConfiguration right)
		{
			// The default comparer returns true for two nulls and false for one null before it
			// calls Equals(StorageConfiguration), so neither operand needs its own null check.
			return EqualityComparer<StorageConfiguration>.Default.Equals(left, right);
		}

		public static bool operator !=(StorageConfiguration left, StorageConfiguration right)
		{
			return !(left == right);
		}
	}
}
