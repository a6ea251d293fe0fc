// Stand-in for MFiles.VAF.Configuration.MFIdentifier: a reference to a vault structure element
// (object type, class, property definition, workflow, state, value list...) written in the
// configuration as an alias, an id or a GUID, and resolved to the element's id against a vault.
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MFiles.VAF.Configuration
{
	[JsonConverter(typeof(MFIdentifierJsonConverter))]
	public partial class MFIdentifier : IEquatable<MFIdentifier>
	{
		private int id = -1;
		private bool idAvailable;

		public MFIdentifier() { }

		public MFIdentifier(int id) { ID = id; }

		/// <summary>An alias, a number (id) or a GUID.</summary>
		public MFIdentifier(string identifier) { Parse(identifier); }

		public MFIdentifier(Guid guid) { Guid = guid.ToString("B").ToUpperInvariant(); }

		public MFIdentifier(MFIdentifier other)
		{
			if (other == null) return;
			Alias = other.Alias; Guid = other.Guid; id = other.id; idAvailable = other.idAvailable; IsResolved = other.IsResolved; ResolvedType = other.ResolvedType;
		}

		private void Parse(string identifier)
		{
			identifier = identifier?.Trim();
			if (string.IsNullOrEmpty(identifier)) return;
			if (int.TryParse(identifier, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)) { ID = n; return; }
			if (System.Guid.TryParse(identifier, out var g)) { Guid = g.ToString("B").ToUpperInvariant(); return; }
			Alias = identifier;
		}

		/// <summary>The element id; -1 when not known.</summary>
		public int ID
		{
			get => id;
			set { id = value; idAvailable = value >= 0 || value < -1; IsResolved = idAvailable; }
		}

		/// <summary>The alias written in the configuration (null when given as id).</summary>
		public string Alias { get; set; }

		/// <summary>The GUID written in the configuration, if any.</summary>
		public string Guid { get; set; }
		public string GUID { get => Guid; set => Guid = value; }

		/// <summary>Whether an id is known (given directly or found by Resolve).</summary>
		public bool IsResolved { get; private set; }
		public bool IsIDAvailable => idAvailable;

		/// <summary>Nothing was configured.</summary>
		public bool IsEmpty => !idAvailable && string.IsNullOrEmpty(Alias) && string.IsNullOrEmpty(Guid);
		public bool HasValue => !IsEmpty;

		/// <summary>The element type this identifier was last resolved as.</summary>
		public Type ResolvedType { get; private set; }

		/// <summary>The text to store: alias, else GUID, else id.</summary>
		public string Value => !string.IsNullOrEmpty(Alias) ? Alias : !string.IsNullOrEmpty(Guid) ? Guid : idAvailable ? id.ToString(CultureInfo.InvariantCulture) : null;

		/// <summary>Records the id found for the alias/GUID.</summary>
		protected void SetResolved(int resolvedId, Type type)
		{
			id = resolvedId;
			idAvailable = resolvedId >= 0;
			IsResolved = idAvailable;
			ResolvedType = type;
		}

		/// <summary>Forgets a resolution made earlier (an id given directly stays).</summary>
		public void Unresolve()
		{
			if (!string.IsNullOrEmpty(Alias) || !string.IsNullOrEmpty(Guid)) { id = -1; idAvailable = false; IsResolved = false; ResolvedType = null; }
		}

		public static implicit operator int(MFIdentifier identifier) => identifier?.ID ?? -1;
		public static implicit operator MFIdentifier(int id) => new MFIdentifier(id);
		public static implicit operator MFIdentifier(string identifier) => new MFIdentifier(identifier);

		public override string ToString()
		{
			if (!string.IsNullOrEmpty(Alias)) return idAvailable ? $"{Alias} ({id})" : Alias;
			if (!string.IsNullOrEmpty(Guid)) return idAvailable ? $"{Guid} ({id})" : Guid;
			return idAvailable ? id.ToString(CultureInfo.InvariantCulture) : string.Empty;
		}

		public bool Equals(MFIdentifier other)
		{
			if (ReferenceEquals(other, null)) return false;
			if (ReferenceEquals(this, other)) return true;
			if (idAvailable && other.idAvailable) return id == other.id;
			if (!string.IsNullOrEmpty(Alias) || !string.IsNullOrEmpty(other.Alias)) return string.Equals(Alias, other.Alias, StringComparison.OrdinalIgnoreCase);
			if (!string.IsNullOrEmpty(Guid) || !string.IsNullOrEmpty(other.Guid)) return string.Equals(Guid, other.Guid, StringComparison.OrdinalIgnoreCase);
			return IsEmpty && other.IsEmpty;
		}

		public override bool Equals(object obj) => obj is MFIdentifier m ? Equals(m) : obj is int i ? idAvailable && id == i : false;

		public override int GetHashCode() => idAvailable ? id.GetHashCode() : (Alias ?? Guid ?? string.Empty).ToLowerInvariant().GetHashCode();

		public static bool operator ==(MFIdentifier a, MFIdentifier b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		public static bool operator !=(MFIdentifier a, MFIdentifier b) => !(a == b);
	}

	/// <summary>Reads an MFIdentifier from a JSON string or number (or {"ID":..,"Alias":..}); writes it as a string.</summary>
	public partial class MFIdentifierJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType) => typeof(MFIdentifier).IsAssignableFrom(objectType);

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var token = JToken.Load(reader);
			switch (token.Type)
			{
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				case JTokenType.Integer:
					return new MFIdentifier(token.Value<int>());
				case JTokenType.String:
					return new MFIdentifier(token.Value<string>());
				case JTokenType.Object:
					var o = (JObject)token;
					var m = new MFIdentifier();
					var alias = (string)(o["Alias"] ?? o["alias"]);
					var guid = (string)(o["GUID"] ?? o["Guid"] ?? o["guid"]);
					var id = o["ID"] ?? o["Id"] ?? o["id"];
					if (!string.IsNullOrEmpty(alias)) m.Alias = alias;
					if (!string.IsNullOrEmpty(guid)) m.Guid = guid;
					if (id != null && id.Type == JTokenType.Integer) m.ID = id.Value<int>();
					else if (id != null && id.Type == JTokenType.String && int.TryParse((string)id, out var n)) m.ID = n;
					return m;
				default:
					return new MFIdentifier(token.ToString());
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var m = value as MFIdentifier;
			if (m == null || m.IsEmpty) { writer.WriteNull(); return; }
			writer.WriteValue(m.Value);
		}
	}
}
