/*
 * Holds a database connection string set through the vault configuration editor, with an optional
 * password stored separately from it. When SecurePassword is false, GetValue returns Value
 * unchanged. Otherwise GetValue cuts the first "Password=" segment out of Value and appends the
 * configured password. Equality and hashing both use all three properties.
 */
namespace Fenleno.ExtensionKit.VAF.Integrations.Sql.Config
{
    using System.Runtime.Serialization;
    using MFiles.VAF.Configuration;

	[DataContract]
	public class ConnectionString : System.IEquatable<ConnectionString>
	{
		[DataMember(Order = 1, Name = "Value")]
		[JsonConfEditor(IsRequired = true, Label = "Value", HelpText = "Database connection string.")]
		public string Value { get; set; } = default!;

		[DataMember(Order = 2, Name = "SecurePassword")]
		[JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Use secure password", HelpText = "Set password to use in connection string. Any password value specified in connectionstring above will be overriden.")]
		public bool SecurePassword { get; set; } = default!;


		/// <summary>
		/// Flagged as a password for configuration security, and shown in the editor only while
		/// SecurePassword is true.
		/// </summary>
		[Security(IsPassword =true)]
		[DataMember(Order = 3, Name = "Password")]
		[JsonConfEditor(IsRequired = false, Label = "Password", HelpText = "Password to use in connection string.",
			Hidden = true, ShowWhen = ".parent._children{.key == 'SecurePassword' && .value == true }")]
		public string Password { get; set; } = default!;

		public override bool Equals(object? obj)
		{
			return this.Equals(obj as ConnectionString);
		}

		public bool Equals(ConnectionString? other)
		{
			return other != null &&
				   this.Value == other.Value &&
				   this.SecurePassword == other.SecurePassword &&
				   this.Password == other.Password;
		}

		public string GetValue()
		{
			if (!SecurePassword)
				return Value;
			var value = Value;
			// The match is case-sensitive and finds only the first occurrence, so a lowercase
			// "password=" stays in the string.
			var startRemove = value.IndexOf("Password=");
			if (startRemove >= 0)
            {
				var semicolonIndex = value.IndexOf(';', startRemove + 1);
				// Without a following semicolon the segment runs to the end. Example:
				// "Server=a;Password=x" with Password "p" becomes "Server=a;", then
				// "Server=a;Password=p;".
				var endRemove = semicolonIndex < 0 ? value.Length : semicolonIndex;
				value = value.Remove(startRemove, endRemove - startRemove);
			}
			value = value.TrimEnd();

			// Removing trailing semicolons leaves exactly one separator before the appended
			// Password.
			value = value.TrimEnd(';');
			return $"{value};Password={Password};";
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Combines the same three fields that Equals compares, so equal instances get
				// equal hashes.
				int hashCode = -493422909;
				hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.Value);
				hashCode = hashCode * -1521134295 + this.SecurePassword.GetHashCode();
				hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.Password);
				return hashCode;
			}
		}

		public static bool operator ==(ConnectionString? left, ConnectionString? right)
		{
			// The default comparer handles null on either side, then calls
			// Equals(ConnectionString).
			return System.Collections.Generic.EqualityComparer<ConnectionString>.Default.Equals(left, right);
		}

		public static bool operator !=(ConnectionString? left, ConnectionString? right)
		{
			return !(left == right);
		}
	}
}
