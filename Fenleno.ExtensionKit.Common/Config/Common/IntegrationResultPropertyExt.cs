/*
 * Extends an integration result property's configuration with an editor mode and settings that
 * choose where placeholder values are resolved from. Sibling-value ShowWhen rules in the
 * configuration editor keep the value-source options hidden unless Mode is 'Advanced', and the
 * search settings hidden unless ValueFrom is 'Specify'.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Search;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    public class IntegrationResultPropertyExt : IntegrationResultProperty
    {
        /// <summary>
        /// Order 0 puts Mode first. The ShowWhen rules of the other members compare against its
        /// serialized value.
        /// </summary>
        [DataMember(Order = 0, Name = "Mode")]
        [JsonConfEditor(DefaultValue = ConfigurationMode.Simple, IsRequired = false)]
        public ConfigurationMode Mode { get; set; }

        /// <summary>
        /// Order 100 places this after members with lower orders, including the search settings at
        /// 11–14 that depend on it. It is shown only when the sibling Mode is 'Advanced'.
        /// </summary>
        [DataMember(Order = 100, Name = "ValueFrom")]
        [JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = ValueFromExt.Source, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }", HelpText = "Whether to resolve placeholder expressions from trigger source, from vault search in ths rule, or from explicitly specified vault search.")]
        public virtual ValueFromExt ValueFrom { get; set; }

        /// <summary>
        /// The serialized key "VaultSearchFilters" differs from the property name. Renaming either
        /// one changes which stored JSON key is read.
        /// </summary>
        [DataMember(Order = 11, Name = "VaultSearchFilters")]
        [JsonConfEditor(IsRequired = false, ChildName = "Static search filter", Label = "Static search filters for Value from", HelpText = "Static vault search filters. \nMultiple search filters are combined with OR operator (at least one must be satisfied). \nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueFrom' && .value == 'Specify' } && ._children{ .key == 'Mode' && .value == 'Advanced' }}")]
        public IEnumerable<Filter> StaticVaultSearchFilters { get; set; }

        /// <summary>
        /// The initializer gives a normally constructed instance an empty list rather than null,
        /// even though the editor default is null.
        /// </summary>
        [DataMember(Order = 12, Name = "DynamicVaultSearchFilters")]
        [JsonConfEditor(IsRequired = false, DefaultValue = null, ChildName = "Dynamic search filter", Label = "Dynamic search filters for Value from", HelpText = "Dynamic vault search filters. Dynamic expressions in these filters will be resolved from trigger source. \nMultiple search filters are combined with OR operator (at least one must be satisfied). \nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueFrom' && .value == 'Specify' } && ._children{ .key == 'Mode' && .value == 'Advanced' }}")]
        public IEnumerable<PropertyCondition> DynamicVaultSearchFilters { get; set; } = new List<PropertyCondition>();

        /// <summary>
        /// Unlike the neighbouring search settings, visibility here checks only ValueFrom, not
        /// Mode.
        /// </summary>
        [DataMember(Order = 13, Name = "SpecifySearchSort")]
        [JsonConfEditor(IsRequired = false, Label = "Search results sort", HelpText = "Sort search results.", Hidden = true, ShowWhen = ".parent{  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}")]
        public VaultSearchSort SpecifySearchSort { get; set; }

        /// <summary>
        /// Shown under the same ValueFrom and Mode conditions as the filters, and false when unset.
        /// </summary>
        [DataMember(Order = 14, Name = "ExcludeSourceFromVaultSearchResults")]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Exclude source from search results", HelpText = "Whether to exclude source object from vault search results.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueFrom' && .value == 'Specify' } && ._children{ .key == 'Mode' && .value == 'Advanced' }}")]
        public bool ExcludeSourceFromVaultSearchResults { get; set; }
    }
}
