/*
 * Holds the serializable settings for a translation service (type, key and address) and gives them
 * value equality. Two instances with the same three values compare equal and hash alike, and the
 * == operator goes through the default comparer, which deals with null operands before Equals
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.VaultTranslate.Framework
{
	[DataContract]
	public class ServiceConfiguration : IEquatable<ServiceConfiguration>
	{
		#region Properties

		[DataMember(Order = 1, Name = "Type")]
		public virtual ServiceType Type { get; set; }

		[DataMember(Order = 2, Name = "SecurityKey")]
		public virtual string SecurityKey { get; set; } = "";

		// Service address; empty means the public Microsoft Translator endpoint.
		[DataMember(Order = 3, Name = "Endpoint")]
		public virtual string Endpoint { get; set; } = "";

		#endregion // Properties

		#region GetHashCode, Equal

		public override bool Equals(object obj)
		{
			return this.Equals(obj as ServiceConfiguration);
		}

		public bool Equals(ServiceConfiguration other)
		{
			// String equality is ordinal and case-sensitive, so a key that differs only in letter
			// case is a different configuration.
			return other != null &&
				   this.Type == other.Type &&
				   this.SecurityKey == other.SecurityKey &&
				   this.Endpoint == other.Endpoint;
		}

		/// <summary>
		/// The hash mixes the same three values that Equals compares, so equal instances hash
		/// alike. Changing a property changes the hash, so an instance should not be changed while
		/// it is a key in a hash set or dictionary.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = -1194679945;
			hashCode = hashCode * -1521134295 + this.Type.GetHashCode();
			// A null key hashes to 0 instead of throwing, which matches Equals, where two null
			// keys count as equal.
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.SecurityKey);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Endpoint);
			return hashCode;
		}

		public static bool operator ==(ServiceConfiguration left, ServiceConfiguration right)
		{
			return EqualityComparer<ServiceConfiguration>.Default.Equals(left, right);
		}

		public static bool operator !=(ServiceConfiguration left, ServiceConfiguration right)
		{
			return !(left == right);
		}
		#endregion // GetHashCode, Equal
	}
}
