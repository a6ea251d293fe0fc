/*
 * Configures how a target object is found by vault search. It combines static filters, filters
 * whose dynamic expressions are resolved from the trigger source, an optional sort, and a flag
 * that drops the source object from the results. The help text defines how filters combine:
 * separate filters are joined with OR and conditions inside one filter are joined with AND. For
 * example, filters A and B, where A holds conditions x and y, match when (x AND y) OR B. The class
 * holds only data; the search that evaluates these settings is outside this file.
 */
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    public class ExtensionMethodsSpecifySearch
    {
        /// <summary>
        /// The serialized key "VaultSearchFilters" differs from the property name, so renaming the
        /// C# property keeps stored configuration readable, but changing Name would not.
        /// </summary>
        [DataMember(Order = 11, Name = "VaultSearchFilters")]
        [JsonConfEditor(IsRequired = false, ChildName = "Static search filter", Label = "Static search filters for Target object",
            HelpText = "Static vault search filters. " +
                "\nMultiple search filters are combined with OR operator (at least one must be satisfied). " +
                "\nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied)."
            )]
        public IEnumerable<Filter> StaticSearchFilters { get; set; }

        /// <summary>
        /// Is stored under "DynamicVaultSearchFilters"; DefaultValue = null means that when nothing
        /// is configured the collection is null, not empty, and readers must check for null.
        /// </summary>
        [DataMember(Order = 12, Name = "DynamicVaultSearchFilters")]
        [JsonConfEditor(IsRequired = false, DefaultValue = null, ChildName = "Dynamic search filter",
            Label = "Dynamic search filters for Target object",
            HelpText = "Dynamic vault search filters. Dynamic expressions in these filters will be resolved from trigger source. " +
                "\nMultiple search filters are combined with OR operator (at least one must be satisfied). " +
                "\nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied)."
            )]
        public IEnumerable<DynamicSearchConditions> DynamicSearchFilters { get; set; }


        /// <summary>
        /// A null value means no sort is configured.
        /// </summary>
        [DataMember(Order = 13, Name = "SpecifySearchSort")]
        [JsonConfEditor(IsRequired = false, Label = "Search results sort", HelpText = "Sort search results.")]
        public VaultSearchSort SpecifySearchSort { get; set; }

        /// <summary>
        /// Defaults to false, so the source object stays in the results unless this is set.
        /// </summary>
        [DataMember(Order = 14, Name = "ExcludeSourceFromVaultSearchResults")]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Exclude source from search results", HelpText = "Whether to exclude source object from vault search results.")]
        public bool ExcludeSourceFromVaultSearchResults { get; set; }
    }
}
