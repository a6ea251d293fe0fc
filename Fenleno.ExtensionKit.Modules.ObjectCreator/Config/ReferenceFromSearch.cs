/*
 * Describes a vault search whose results are linked through a lookup property. It combines static
 * filters, dynamic filters resolved from the trigger source, an optional sort, and a flag to leave
 * the source object out of the results. None of the members has an initializer, so unset
 * collections and the sort are null. None has a visibility rule either, so the editor shows all of
 * them.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Search;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Config
{
    [DataContract]
    public class ReferenceFromSearch
    {
        /// <summary>
        /// Stored under "VaultSearchFilters", the same key IntervalSettings uses for its static
        /// filters.
        /// </summary>
        [DataMember(Order = 1, Name = "VaultSearchFilters")]
        [JsonConfEditor(IsRequired = false,
            ChildName = "Static search filter",
            Label = "Static search filters",
            HelpText = "Static vault search filters. " +
            "\nMultiple search filters are combined with OR operator (at least one must be satisfied). " +
            "\nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied)."
        )]
        public IEnumerable<Filter> StaticVaultSearchFilters { get; set; }

        /// <summary>
        /// The C# property is named DynamicSearchFilters but is serialized as
        /// "DynamicVaultSearchFilters". Renaming the property keeps stored data intact, but
        /// changing the Name string does not.
        /// </summary>
        [DataMember(Order = 2, Name = "DynamicVaultSearchFilters")]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = null,
            ChildName = "Dynamic search filter",
            Label = "Dynamic search filters",
            HelpText = "Dynamic vault search filters. Dynamic expressions in these filters will be resolved from trigger source. " +
            "\nMultiple search filters are combined with OR operator (at least one must be satisfied). " +
            "\nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied). " +
            "\nIf static search filters are not set, then it is mandatory to include target class condition in dynamic search filters."
        )]
        public IEnumerable<DynamicSearchConditions> DynamicSearchFilters { get; set; }

        [DataMember(Order = 3, Name = nameof(SpecifySearchSort))]
        [JsonConfEditor(IsRequired = false,
            Label = "Search results sort",
            HelpText = "Sort search results.")]
        public VaultSearchSort SpecifySearchSort { get; set; }

        /// <summary>
        /// The field default of false matches the editor default.
        /// </summary>
        [DataMember(Order = 4, Name = nameof(ExcludeSourceFromVaultSearchResults))]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = false,
            Label = "Exclude source from search results",
            HelpText = "Whether to exclude source object from vault search results.")]
        public bool ExcludeSourceFromVaultSearchResults { get; set; }

        /// <summary>
        /// Only lookup or multi-select lookup properties can be chosen. Unlike the other members,
        /// it has no JsonConfEditor attribute, so no label or help text is set here.
        /// </summary>
        [DataMember(Order = 5, Name = nameof(Property))]
        [MFPropertyDef(

            Required = false,
            AllowEmpty = true,
            Datatypes = new MFilesAPI.MFDataType[] {
                    MFilesAPI.MFDataType.MFDatatypeLookup,
                    MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup
                }
            )]
        public MFIdentifier Property { get; set; }
    }
}
