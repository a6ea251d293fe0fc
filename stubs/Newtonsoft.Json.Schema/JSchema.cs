// Stand-in for Newtonsoft.Json.Schema (AGPL/commercial, not used here), namespace Newtonsoft.Json.Schema:
// JSchema, JSchemaType, the JToken.IsValid(schema, out errors) extension and License. A JSchema wraps an
// NJsonSchema JsonSchema (served NJsonSchema 11.6.2): parsing, printing and validation are done by
// NJsonSchema. License.RegisterLicense always refuses: no licence is accepted in this build.
// (Newtonsoft.Json itself still carries its old, obsolete Newtonsoft.Json.Schema.JsonSchema types; the
// names here do not clash with them.)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using NJsonSchema;
using NJSchema = NJsonSchema.JsonSchema;
using NJsonSchema.Validation;

namespace Newtonsoft.Json.Schema
{
    /// <summary>JSON types of a schema (flags).</summary>
    [Flags]
    public enum JSchemaType
    {
        None = 0,
        String = 1,
        Number = 2,
        Integer = 4,
        Boolean = 8,
        Object = 16,
        Array = 32,
        Null = 64,
    }

    /// <summary>Raised for schema errors, and by the refused licence.</summary>
    [Serializable]
    public partial class JSchemaException : JsonException
    {
        public JSchemaException(string message) : base(message) { }
        public JSchemaException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>A JSON schema, backed by an NJsonSchema JsonSchema.</summary>
    public partial class JSchema
    {
        static readonly ConditionalWeakTable<NJSchema, JSchema> Wrappers = new ConditionalWeakTable<NJSchema, JSchema>();

        internal NJSchema Inner { get; }

        JSchema(NJSchema inner) { Inner = inner ?? throw new ArgumentNullException(nameof(inner)); }

        /// <summary>A new empty schema (accepts any JSON).</summary>
        public JSchema() : this(new NJSchema()) { Wrappers.Add(Inner, this); }

        /// <summary>The one wrapper of an NJsonSchema schema (same object each time, so identity holds).</summary>
        internal static JSchema Wrap(NJSchema inner)
            => inner == null ? null : Wrappers.GetValue(inner, s => new JSchema(s));

        /// <summary>Reads a schema from its JSON text.</summary>
        public static JSchema Parse(string json)
        {
            if (json == null) throw new ArgumentNullException(nameof(json));
            try
            {
                return Wrap(NJSchema.FromJsonAsync(json).ConfigureAwait(false).GetAwaiter().GetResult());
            }
            catch (JsonException e)
            {
                throw new JSchemaException("Could not read the JSON schema: " + e.Message, e);
            }
        }

        NJSchema Actual => Inner.HasReference ? Inner.ActualSchema : Inner;

        /// <summary>The JSON types allowed; null when the schema does not restrict them.</summary>
        public JSchemaType? Type
        {
            get
            {
                var t = Actual.Type;
                if (t == JsonObjectType.None) return null;
                var r = JSchemaType.None;
                if (t.HasFlag(JsonObjectType.String)) r |= JSchemaType.String;
                if (t.HasFlag(JsonObjectType.Number)) r |= JSchemaType.Number;
                if (t.HasFlag(JsonObjectType.Integer)) r |= JSchemaType.Integer;
                if (t.HasFlag(JsonObjectType.Boolean)) r |= JSchemaType.Boolean;
                if (t.HasFlag(JsonObjectType.Object)) r |= JSchemaType.Object;
                if (t.HasFlag(JsonObjectType.Array)) r |= JSchemaType.Array;
                if (t.HasFlag(JsonObjectType.Null)) r |= JSchemaType.Null;
                return r;
            }
            set
            {
                var v = value ?? JSchemaType.None;
                var t = JsonObjectType.None;
                if (v.HasFlag(JSchemaType.String)) t |= JsonObjectType.String;
                if (v.HasFlag(JSchemaType.Number)) t |= JsonObjectType.Number;
                if (v.HasFlag(JSchemaType.Integer)) t |= JsonObjectType.Integer;
                if (v.HasFlag(JSchemaType.Boolean)) t |= JsonObjectType.Boolean;
                if (v.HasFlag(JSchemaType.Object)) t |= JsonObjectType.Object;
                if (v.HasFlag(JSchemaType.Array)) t |= JsonObjectType.Array;
                if (v.HasFlag(JSchemaType.Null)) t |= JsonObjectType.Null;
                Actual.Type = t;
            }
        }

        /// <summary>The object properties of the schema (a snapshot; keys as in the schema).</summary>
        public IDictionary<string, JSchema> Properties
            => Actual.ActualProperties.ToDictionary(p => p.Key, p => Wrap(p.Value.HasReference ? p.Value.ActualSchema : (NJSchema)p.Value));

        /// <summary>The item schemas of an array schema (the single "items" schema, or the tuple items).</summary>
        public IList<JSchema> Items
        {
            get
            {
                var list = new List<JSchema>();
                if (Actual.Item != null) list.Add(Wrap(Actual.Item.ActualSchema));
                list.AddRange(Actual.Items.Select(i => Wrap(i.ActualSchema)));
                return list;
            }
        }

        /// <summary>The schema as JSON text.</summary>
        public override string ToString() => Inner.ToJson();
    }

    /// <summary>Validation extension on JSON tokens.</summary>
    public static partial class SchemaExtensions
    {
        public static bool IsValid(this JToken source, JSchema schema)
            => IsValid(source, schema, out IList<string> _);

        /// <summary>Validates <paramref name="source"/> against <paramref name="schema"/>; the messages name the kind and path of each error.</summary>
        public static bool IsValid(this JToken source, JSchema schema, out IList<string> errorMessages)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (schema == null) throw new ArgumentNullException(nameof(schema));
            var errors = schema.Inner.Validate(source);
            errorMessages = new List<string>();
            foreach (var e in errors) AddMessages(e, errorMessages);
            return errors.Count == 0;
        }

        static void AddMessages(ValidationError error, IList<string> messages)
        {
            if (error is ChildSchemaValidationError child && child.Errors.Count > 0)
            {
                foreach (var inner in child.Errors.SelectMany(kv => kv.Value))
                    AddMessages(inner, messages);
                return;
            }
            var path = string.IsNullOrEmpty(error.Path) ? "#" : error.Path;
            var where = error.HasLineInfo ? $", line {error.LineNumber}, position {error.LinePosition}" : string.Empty;
            messages.Add($"{error.Kind}: {error.Property ?? string.Empty} Path '{path}'{where}.".Replace(":  Path", ": Path"));
        }
    }

    /// <summary>Licence registration of the schema library: always refused in this build.</summary>
    public static partial class License
    {
        public static void RegisterLicense(string license)
            => throw new JSchemaException("Licence refused: this build accepts no Newtonsoft.Json.Schema licence.");
    }
}
