// Stand-in for MFiles.VAF.Configuration.Data: reading and writing configuration objects as JSON.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MFiles.VAF.Configuration.Data
{
	public static partial class ConfigurationJson
	{
		/// <summary>Settings used: enums as names, nulls left out, members by their [DataMember] names.</summary>
		public static JsonSerializerSettings Settings => new JsonSerializerSettings
		{
			NullValueHandling = NullValueHandling.Ignore,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			Converters = { new StringEnumConverter(), new MFIdentifierJsonConverter() }
		};

		public static T Deserialize<T>(string json) => string.IsNullOrWhiteSpace(json) ? default(T) : JsonConvert.DeserializeObject<T>(json, Settings);

		public static object Deserialize(string json, Type type) => string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject(json, type, Settings);

		public static string Serialize(object configuration, bool indented = true) => JsonConvert.SerializeObject(configuration, indented ? Formatting.Indented : Formatting.None, Settings);
	}
}
