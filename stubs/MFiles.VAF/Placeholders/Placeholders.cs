// Stand-in for MFiles.VAF.Placeholders: a small placeholder engine. A template holds %...% paths whose
// levels are separated by '.'; a level is PROPERTY_<id> / PROPERTY_{alias} (follows lookups, or gives
// the property's value at the last level) or a registered command (PlaceholderCommandHandler found by
// name in the CommandProviders). Expansion starts from an object (ObjectContext of one ObjVerEx).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.Placeholders;
using MFilesAPI;

namespace MFiles.VAF.Placeholders
{
    public interface IExpansionContext : IEnumerable { ExpansionContextType ContextType { get; } }

    public partial class TextContext : List<string>, IExpansionContext
    {
        public TextContext() { }
        public TextContext(IEnumerable<string> items) : base(items ?? Enumerable.Empty<string>()) { }
        public ExpansionContextType ContextType => ExpansionContextType.Text;
    }

    public partial class ObjectContext : List<ObjVerEx>, IExpansionContext
    {
        public ObjectContext() { }
        public ObjectContext(IEnumerable<ObjVerEx> items) : base(items ?? Enumerable.Empty<ObjVerEx>()) { }
        public ExpansionContextType ContextType => ExpansionContextType.Object;
    }

    /// <summary>Typed values (of the property at the last level).</summary>
    public partial class TypedValueContext : List<TypedValue>, IExpansionContext
    {
        public ExpansionContextType ContextType => ExpansionContextType.GeneralExpansion;
    }

    /// <summary>Keeps loaded objects while one template is expanded.</summary>
    public partial class ObjVerExReadCache
    {
        private readonly Dictionary<string, ObjVerEx> cache = new Dictionary<string, ObjVerEx>();
        public ObjVerExReadCache(Vault vault) { Vault = vault; }
        public Vault Vault { get; }
        public ObjVerEx Get(ObjVer objVer)
        {
            var key = objVer.Type + "-" + objVer.ID + "-" + objVer.Version;
            if (!cache.TryGetValue(key, out var o)) cache[key] = o = new ObjVerEx(Vault, objVer);
            return o;
        }
    }

    /// <summary>One level of a placeholder path ("PROPERTY_{PD.X}", "NOW"...).</summary>
    public partial class PlaceholderLevel
    {
        public PlaceholderLevel(string text, PlaceholderLevelType type) { Text = text; Type = type; }
        public string Text { get; }
        public string Name => Text;
        public PlaceholderLevelType Type { get; }
        public override string ToString() => Text;
    }

    public partial class ExpandedLevel
    {
        public ExpandedLevel(PlaceholderLevel level, IExpansionContext input, IExpansionContext output, string text = null, List<PlaceholderTemplateIssue> issues = null)
        { Level = level; Input = input; Output = output; Text = text; Issues = issues ?? new List<PlaceholderTemplateIssue>(); }
        public PlaceholderLevel Level { get; }
        public IExpansionContext Input { get; }
        public IExpansionContext Output { get; }
        public string Text { get; }
        public List<PlaceholderTemplateIssue> Issues { get; }
    }

    public partial class ClientPlaceholderCommand
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>Base of a placeholder command.</summary>
    public abstract partial class PlaceholderCommandHandler
    {
        public PlaceholderLevel Level { get; set; }
        public abstract ExpansionContextType ContextType { get; }
        public abstract ExpansionContextType[] AcceptsContextTypes { get; }
        protected abstract PlaceholderLevelType[] SupportedTypes { get; }
        protected virtual List<PlaceholderTemplateIssue> Initialize() => new List<PlaceholderTemplateIssue>();
        public List<PlaceholderTemplateIssue> Init(PlaceholderLevel level) { Level = level; return Initialize() ?? new List<PlaceholderTemplateIssue>(); }
        public abstract ExpandedLevel Expand(IExpansionContext context, ObjVerExReadCache cache);
        public virtual IEnumerable<ClientPlaceholderCommand> GetClientDefinitions(string commandName, string displayName)
            => new[] { new ClientPlaceholderCommand { Name = commandName, DisplayName = displayName ?? commandName } };
    }

    public interface IPlaceholderCommandProvider
    {
        string CommandName { get; }
        string DisplayName { get; }
        PlaceholderCommandHandler Create();
    }

    public partial class PlaceholderCommandProvider<THandler> : IPlaceholderCommandProvider where THandler : PlaceholderCommandHandler, new()
    {
        public PlaceholderCommandProvider(string commandName, string displayName = null) { CommandName = commandName; DisplayName = displayName ?? commandName; }
        public string CommandName { get; }
        public string DisplayName { get; }
        public PlaceholderCommandHandler Create() => new THandler();
    }

    public partial class CommandProviders : List<IPlaceholderCommandProvider>
    {
        public static CommandProviders GetDefaultProviders() => new CommandProviders();
        public IPlaceholderCommandProvider Find(string name) => this.LastOrDefault(p => string.Equals(p.CommandName, name, StringComparison.OrdinalIgnoreCase));
    }

    public partial class TemplateContext
    {
        public Vault Vault { get; set; }
        public ObjVerEx Object { get; set; }
    }

    public partial class PlaceholderTemplateSettings
    {
        public bool HideMissingValues { get; set; } = true;
        public CommandProviders CommandProviders { get; set; } = CommandProviders.GetDefaultProviders();
        public string MultiValueSeparator { get; set; } = "; ";
    }

    /// <summary>The result of expanding a template: the text and the values of each placeholder.</summary>
    public partial class ExpandedPlaceholderTemplate
    {
        public string Template { get; set; }
        public string Text { get; set; }
        public List<object> Values { get; } = new List<object>();
        public List<PlaceholderTemplateIssue> Issues { get; } = new List<PlaceholderTemplateIssue>();
        /// <summary>The values of the placeholders as T (Lookup, TypedValue, string, ObjVerEx).</summary>
        public IEnumerable<T> GetExpandedValues<T>()
        {
            foreach (var v in Values)
            {
                if (v is T t) { yield return t; continue; }
                if (typeof(T) == typeof(Lookup))
                {
                    if (v is ObjVerEx o) yield return (T)(object)new Lookup { ObjectType = o.Type, Item = o.ID, DisplayValue = o.Title };
                    else if (v is TypedValue tv && !tv.IsNULL() && tv.DataType == MFDataType.MFDatatypeLookup) yield return (T)(object)tv.GetValueAsLookup();
                    else if (v is TypedValue tvs && !tvs.IsNULL() && tvs.DataType == MFDataType.MFDatatypeMultiSelectLookup) foreach (var l in tvs.GetValueAsLookups()) yield return (T)(object)l;
                }
                else if (typeof(T) == typeof(TypedValue))
                {
                    var r = new TypedValue();
                    if (v is ObjVerEx o) r.SetValue(MFDataType.MFDatatypeLookup, o.ID);
                    else if (v is string s) r.SetValue(MFDataType.MFDatatypeText, s);
                    else continue;
                    yield return (T)(object)r;
                }
                else if (typeof(T) == typeof(string)) yield return (T)(object)(v is TypedValue tv2 ? tv2.DisplayValue : v is ObjVerEx o2 ? o2.Title : v?.ToString());
            }
        }
        public override string ToString() => Text;
    }

    /// <summary>Expands templates; derived environments add commands in GetCommandProviders.</summary>
    public partial class PlaceholderEnvironment
    {
        private static readonly Regex Token = new Regex("%([^%\\s]+)%", RegexOptions.Compiled);

        protected virtual CommandProviders GetCommandProviders(TemplateContext context) => CommandProviders.GetDefaultProviders();

        public ExpandedPlaceholderTemplate Expand(string template, ObjVerEx obj, PlaceholderTemplateSettings settings = null)
        {
            settings ??= new PlaceholderTemplateSettings();
            var providers = new CommandProviders();
            providers.AddRange(GetCommandProviders(new TemplateContext { Vault = obj?.Vault, Object = obj }) ?? new CommandProviders());
            if (settings.CommandProviders != null) providers.AddRange(settings.CommandProviders);
            return ExpandWith(template, obj, settings, providers);
        }

        internal static ExpandedPlaceholderTemplate ExpandWith(string template, ObjVerEx obj, PlaceholderTemplateSettings settings, CommandProviders providers)
        {
            var result = new ExpandedPlaceholderTemplate { Template = template };
            var cache = new ObjVerExReadCache(obj?.Vault);
            result.Text = Token.Replace(template ?? "", m =>
            {
                var values = ExpandPath(m.Groups[1].Value, obj, cache, providers, result.Issues);
                if (values == null) return settings.HideMissingValues ? "" : m.Value;
                result.Values.AddRange(values);
                return string.Join(settings.MultiValueSeparator, values.Select(v => v is TypedValue tv ? tv.DisplayValue : v is ObjVerEx o ? o.Title : Convert.ToString(v, CultureInfo.CurrentCulture)).Where(s => !string.IsNullOrEmpty(s)));
            });
            return result;
        }

        private static List<object> ExpandPath(string path, ObjVerEx obj, ObjVerExReadCache cache, CommandProviders providers, List<PlaceholderTemplateIssue> issues)
        {
            IExpansionContext ctx = new ObjectContext(obj == null ? new ObjVerEx[0] : new[] { obj });
            var levels = Regex.Split(path, @"\.(?![^{]*\})");
            for (int i = 0; i < levels.Length; i++)
            {
                var lvl = levels[i];
                var pm = Regex.Match(lvl, @"^PROPERTY_(?:\{([^}]*)\}|([0-9]+))$", RegexOptions.IgnoreCase);
                if (pm.Success)
                {
                    if (!(ctx is ObjectContext objs)) return null;
                    var id = pm.Groups[1].Success ? new MFIdentifier(pm.Groups[1].Value) : new MFIdentifier(int.Parse(pm.Groups[2].Value, CultureInfo.InvariantCulture));
                    if (i == levels.Length - 1)
                    {
                        var tvs = new TypedValueContext();
                        foreach (var o in objs) { var p = o.GetProperty(id); if (p != null && !p.TypedValue.IsNULL()) tvs.Add(p.TypedValue); }
                        ctx = tvs;
                    }
                    else ctx = new ObjectContext(objs.SelectMany(o => o.GetDirectReferences(id)));
                    continue;
                }
                var name = lvl.Trim('{', '}');
                var provider = providers.Find(name);
                if (provider == null)
                {
                    // Built-in object values.
                    if (ctx is ObjectContext oc && i == levels.Length - 1)
                    {
                        var t = oc.Select(o => o.ExpandPlaceholderText("%" + name + "%", false)).Where(s => s != "%" + name + "%").ToList();
                        if (t.Count == oc.Count && t.Count > 0) { ctx = new TextContext(t); continue; }
                    }
                    issues.Add(new PlaceholderTemplateIssue("Unknown placeholder '" + lvl + "'."));
                    return null;
                }
                var handler = provider.Create();
                issues.AddRange(handler.Init(new PlaceholderLevel(lvl, PlaceholderLevelType.Command)));
                var expanded = handler.Expand(ctx, cache);
                if (expanded?.Issues != null) issues.AddRange(expanded.Issues);
                ctx = expanded?.Output ?? (expanded?.Text != null ? new TextContext(new[] { expanded.Text }) : ctx);
            }
            return ctx.Cast<object>().ToList();
        }
    }

    /// <summary>A template text that expands with the commands of TEnvironment.</summary>
    public partial class PlaceholderTextEx<TEnvironment> where TEnvironment : PlaceholderEnvironment, new()
    {
        public PlaceholderTextEx() { }
        public PlaceholderTextEx(string template) { Template = template; }
        public string Template { get; set; }
        public string ExpandText(ObjVerEx obj, PlaceholderTemplateSettings settings = null) => new TEnvironment().Expand(Template, obj, settings).Text;
        public ExpandedPlaceholderTemplate Expand(ObjVerEx obj, PlaceholderTemplateSettings settings = null) => new TEnvironment().Expand(Template, obj, settings);
        public static implicit operator string(PlaceholderTextEx<TEnvironment> value) => value?.Template;
        public static implicit operator PlaceholderTextEx<TEnvironment>(string value) => value == null ? null : new PlaceholderTextEx<TEnvironment>(value);
        public override string ToString() => Template;
    }
}
