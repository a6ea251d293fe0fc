// Stand-in for Newtonsoft.Json.Schema (AGPL/commercial, not used here), namespace
// Newtonsoft.Json.Schema.Generation: JSchemaGenerator, generation providers and their context.
// Generation is handed on to NJsonSchema (served NJsonSchema 11.6.2 with NJsonSchema.NewtonsoftJson, so
// Newtonsoft attributes and contracts are followed). Objects allow additional properties, as the
// callers check unknown keys separately. Providers are asked for every generated type (parent contract
// null) and for every object member (parent contract = the declaring type's contract); a schema they
// return replaces the generated one.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using NJsonSchema;
using NJsonSchema.Generation;
using NJsonSchema.NewtonsoftJson.Generation;
using NJSchema = NJsonSchema.JsonSchema;

namespace Newtonsoft.Json.Schema.Generation
{
    /// <summary>Order of the properties in generated schemas.</summary>
    public enum SchemaPropertyOrderHandling
    {
        Default = 0,
        Alphabetical = 1,
    }

    /// <summary>What a generation provider is asked about.</summary>
    public partial class JSchemaTypeGenerationContext
    {
        internal JSchemaTypeGenerationContext(Type objectType, JsonContainerContract parentContract, JSchemaGenerator generator)
        {
            ObjectType = objectType;
            ParentContract = parentContract;
            Generator = generator;
        }

        /// <summary>The type a schema is wanted for.</summary>
        public Type ObjectType { get; }
        /// <summary>The contract of the object holding the member, or null for a type on its own.</summary>
        public JsonContainerContract ParentContract { get; }
        public JSchemaGenerator Generator { get; }
    }

    /// <summary>Customises the schema of some types; returning null keeps the generated one.</summary>
    public abstract partial class JSchemaGenerationProvider
    {
        public abstract JSchema GetSchema(JSchemaTypeGenerationContext context);
        public virtual bool CanGenerateSchema(JSchemaTypeGenerationContext context) => true;
    }

    /// <summary>Writes enums as their string names.</summary>
    public partial class StringEnumGenerationProvider : JSchemaGenerationProvider
    {
        public override JSchema GetSchema(JSchemaTypeGenerationContext context)
        {
            var type = Nullable.GetUnderlyingType(context.ObjectType) ?? context.ObjectType;
            if (!type.IsEnum) return null;
            var settings = new NewtonsoftJsonSchemaGeneratorSettings();
            settings.SerializerSettings.Converters.Add(new StringEnumConverter());
            return JSchema.Wrap(NJSchema.FromType(type, settings));
        }

        public override bool CanGenerateSchema(JSchemaTypeGenerationContext context)
            => (Nullable.GetUnderlyingType(context.ObjectType) ?? context.ObjectType).IsEnum;
    }

    /// <summary>Generates a JSchema from a .NET type.</summary>
    public partial class JSchemaGenerator
    {
        public IList<JSchemaGenerationProvider> GenerationProviders { get; } = new List<JSchemaGenerationProvider>();
        public SchemaPropertyOrderHandling SchemaPropertyOrderHandling { get; set; }
        public IContractResolver ContractResolver { get; set; }

        public JSchema Generate(Type type) => Generate(type, false);

        public JSchema Generate(Type type, bool rootSchemaNullable)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            var settings = new NewtonsoftJsonSchemaGeneratorSettings
            {
                AlwaysAllowAdditionalObjectProperties = true,
                FlattenInheritanceHierarchy = true,
            };
            if (ContractResolver != null) settings.SerializerSettings.ContractResolver = ContractResolver;
            // Any StringEnumGenerationProvider in the list turns every enum in the whole schema
            // into strings, wherever it stands and whatever it would return.
            // Newtonsoft.Json.Schema instead asks that provider per type, in list order, like any
            // other provider.
            if (GenerationProviders.OfType<StringEnumGenerationProvider>().Any())
                settings.SerializerSettings.Converters.Add(new StringEnumConverter());
            var custom = GenerationProviders.Where(p => p != null && !(p is StringEnumGenerationProvider)).ToList();
            if (custom.Count > 0)
                settings.SchemaProcessors.Add(new ProviderProcessor(this, custom, settings));

            var schema = NJSchema.FromType(type, settings);
            if (rootSchemaNullable && schema.Type != JsonObjectType.None)
                schema.Type |= JsonObjectType.Null;
            if (SchemaPropertyOrderHandling == SchemaPropertyOrderHandling.Alphabetical)
                SortProperties(schema, new HashSet<NJSchema>());
            return JSchema.Wrap(schema);
        }

        static void SortProperties(NJSchema schema, HashSet<NJSchema> seen)
        {
            if (schema == null || !seen.Add(schema)) return;
            if (schema.Properties.Count > 1)
            {
                var sorted = schema.Properties.OrderBy(p => p.Key, StringComparer.Ordinal).ToList();
                schema.Properties.Clear();
                foreach (var p in sorted) schema.Properties.Add(p.Key, p.Value);
            }
            foreach (var child in schema.Properties.Values.Cast<NJSchema>()
                         .Concat(schema.Definitions.Values).Concat(schema.AllOf).Concat(schema.OneOf).Concat(schema.AnyOf)
                         .Concat(schema.Items).Concat(new[] { schema.Item, schema.AdditionalPropertiesSchema, schema.Reference }))
                SortProperties(child, seen);
        }

        /// <summary>Asks the providers while NJsonSchema generates each type.</summary>
        sealed class ProviderProcessor : ISchemaProcessor
        {
            readonly JSchemaGenerator _owner;
            readonly List<JSchemaGenerationProvider> _providers;
            readonly NewtonsoftJsonSchemaGeneratorSettings _settings;

            public ProviderProcessor(JSchemaGenerator owner, List<JSchemaGenerationProvider> providers, NewtonsoftJsonSchemaGeneratorSettings settings)
            {
                _owner = owner;
                _providers = providers;
                _settings = settings;
            }

            JSchema Ask(Type type, JsonContainerContract parent)
            {
                var context = new JSchemaTypeGenerationContext(type, parent, _owner);
                foreach (var p in _providers)
                {
                    if (!p.CanGenerateSchema(context)) continue;
                    var s = p.GetSchema(context);
                    if (s != null) return s;
                }
                return null;
            }

            public void Process(SchemaProcessorContext context)
            {
                var type = context.ContextualType.OriginalType;
                var own = Ask(type, null);
                if (own != null)
                {
                    Replace(context.Schema, own.Inner);
                    return;
                }
                if (!(_settings.ResolveContract(type) is JsonObjectContract contract)) return;
                foreach (var member in contract.Properties.Where(m => !m.Ignored && m.PropertyType != null))
                {
                    if (!context.Schema.Properties.TryGetValue(member.PropertyName, out var property)) continue;
                    var replacement = Ask(member.PropertyType, contract);
                    if (replacement != null) Replace(property, replacement.Inner);
                }
            }

            /// <summary>
            /// Only the type, items, enumeration values, properties and the additional-properties
            /// flag of the provider's schema are copied into the generated one. Its other keywords
            /// (required, format, bounds, description) are not carried over. Newtonsoft.Json.Schema
            /// uses the schema the provider returns as it is.
            /// </summary>
            static void Replace(NJSchema target, NJSchema source)
            {
                var actual = source.HasReference ? source.ActualSchema : source;
                target.Reference = null;
                target.AllOf.Clear();
                target.OneOf.Clear();
                target.AnyOf.Clear();
                target.Properties.Clear();
                target.Enumeration.Clear();
                target.EnumerationNames.Clear();
                target.Item = actual.Item;
                target.Type = actual.Type;
                foreach (var e in actual.Enumeration) target.Enumeration.Add(e);
                foreach (var p in actual.Properties) target.Properties.Add(p.Key, p.Value);
                target.AllowAdditionalProperties = actual.AllowAdditionalProperties;
            }
        }
    }
}
