/*
 * Configures where an interval duplication takes its start date, end date and cron expression
 * from. IntervalPropertiesFrom chooses between values typed into the editor and dynamic sources: a
 * reference property on the source object, or a vault search built from static and dynamic filters
 * with a sort and a source-exclusion option. The static and dynamic date members are paired, and
 * for any IntervalPropertiesFrom value the editor shows exactly one member of each pair. The cron
 * expression is always shown.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Config.DuplicateAction
{
    [DataContract]
    public class IntervalSettings
    {
        /// <summary>
        /// The editor default is Static. The visibility expressions below match against
        /// 'FromReferenceOnSource' and 'FromSearch', and the date pairs additionally list
        /// 'FromSource' and 'FromVaultSearch'.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(IntervalPropertiesFrom))]
        [JsonConfEditor(IsRequired = false,
            Label = "Interval properties type",
            DefaultValue = IntervalPropertiesFrom.Static,
            HelpText = "Choose how you want to define date and cron expression settings. \nStatically or dynamically.")]
        public IntervalPropertiesFrom IntervalPropertiesFrom { get; set; }

        /// <summary>
        /// Defaults to null and is shown only for FromReferenceOnSource.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(ReferenceProperty))]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        [JsonConfEditor(
                Label = "Reference property",
                HelpText = "Object reference on source object. " +
                "\nIf multiple objects are referenced, first will be used to get dates and cron expression from.",
                Hidden = true,
                ShowWhen = ".parent{ ._children{ (.key == 'IntervalPropertiesFrom' && .value == 'FromReferenceOnSource') }}")]
        public MFIdentifier ReferenceProperty { get; set; } = null;

        /// <summary>
        /// Stored under the key "VaultSearchFilters". It defaults to null, while
        /// DynamicVaultSearchFilters defaults to an empty list, so readers must handle both null
        /// and empty.
        /// </summary>
        [DataMember(Order = 2, Name = "VaultSearchFilters")]
        [JsonConfEditor(
            IsRequired = false,
            ChildName = "Static search filter",
            Label = "Static search filters for Value from",
            HelpText = "Static vault search filters. " +
            "\nMultiple search filters are combined with OR operator (at least one must be satisfied). " +
            "\nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).",
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'IntervalPropertiesFrom' && .value == 'FromSearch' } }"
        )]
        public IEnumerable<Filter> StaticVaultSearchFilters { get; set; } = null;

        /// <summary>
        /// Defaults to null, meaning no sort is configured. It is shown only for FromSearch.
        /// </summary>
        [DataMember(Order = 4, Name = nameof(SpecifySearchSort))]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Search results sort",
            HelpText = "Sort search results.",
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'IntervalPropertiesFrom' && .value == 'FromSearch' } }"
            )]
        public VaultSearchSort SpecifySearchSort { get; set; } = null;

        /// <summary>
        /// Without an initializer this is false, which matches the editor default.
        /// </summary>
        [DataMember(Order = 5, Name = nameof(ExcludeSourceFromVaultSearchResults))]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = false,
            Label = "Exclude source from search results",
            HelpText = "Whether to exclude source object from vault search results.",
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'IntervalPropertiesFrom' && .value == 'FromSearch' } }"
        )]
        public bool ExcludeSourceFromVaultSearchResults { get; set; }

        /// <summary>
        /// Nullable, so null means no date was entered. HideWhen hides it for the four dynamic
        /// source values, which leaves it visible for Static and for any value not listed.
        /// </summary>
        [DataMember(Order = 6, Name = nameof(StaticStartDate))]
        [JsonConfEditor(
            Label = "Start date",
            Hidden = false,
            TypeEditor = "date",
            HideWhen = ".parent{._children{.key == 'IntervalPropertiesFrom' && (.value == 'FromSource' || .value == 'FromReferenceOnSource' || .value == 'FromVaultSearch' || .value == 'FromSearch') }}",
            HelpText = "When empty it will be used current datetime."
            )]
        public DateTime? StaticStartDate { get; set; }

        /// <summary>
        /// Its ShowWhen lists the same four values as StaticStartDate's HideWhen, so exactly one of
        /// the two start-date fields is visible. Only date properties can be chosen.
        /// </summary>
        [DataMember(Order = 6, Name = nameof(DynamicStartDate))]
        [MFPropertyDef(
                Required = false,
                AllowEmpty = true,
                Datatypes = new MFilesAPI.MFDataType[] {
                    MFilesAPI.MFDataType.MFDatatypeDate
                }
            )]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Start date",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'IntervalPropertiesFrom' && (.value == 'FromSource' || .value == 'FromReferenceOnSource' || .value == 'FromVaultSearch' || .value == 'FromSearch') }}",
            HelpText = "When empty it will be used current datetime."
            )]
        public MFIdentifier DynamicStartDate { get; set; }

        /// <summary>
        /// Nullable like the start date, and hidden under the same four source values.
        /// </summary>
        [DataMember(Order = 7, Name = nameof(StaticEndDate))]
        [JsonConfEditor(
            Label = "End date",
            Hidden = false,
            TypeEditor = "date",
            HideWhen = ".parent{._children{.key == 'IntervalPropertiesFrom' && (.value == 'FromSource' || .value == 'FromReferenceOnSource' || .value == 'FromVaultSearch' || .value == 'FromSearch') }}"
            )]
        public DateTime? StaticEndDate { get; set; }

        /// <summary>
        /// Mirrors StaticEndDate's HideWhen so that exactly one end-date field is visible at a
        /// time.
        /// </summary>
        [DataMember(Order = 7, Name = nameof(DynamicEndDate))]
        [MFPropertyDef(
                Required = false,
                AllowEmpty = true,
                Datatypes = new MFilesAPI.MFDataType[] {
                    MFilesAPI.MFDataType.MFDatatypeDate
                }
            )]
        [JsonConfEditor(
            IsRequired = false,
            Label = "End date",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'IntervalPropertiesFrom' && (.value == 'FromSource' || .value == 'FromReferenceOnSource' || .value == 'FromVaultSearch' || .value == 'FromSearch') }}"
            )]
        public MFIdentifier DynamicEndDate { get; set; }

        /// <summary>
        /// Declared here but given Order 3, so it is serialized between the static filters and the
        /// sort; Order, not declaration position, fixes the sequence. Defaults to an empty list.
        /// </summary>
        [DataMember(Order = 3, Name = nameof(DynamicVaultSearchFilters))]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = null,
            ChildName = "Dynamic search filter",
            Label = "Dynamic search filters for Value from",
            HelpText = "Dynamic vault search filters. Dynamic expressions in these filters will be resolved from trigger source. " +
            "\nMultiple search filters are combined with OR operator (at least one must be satisfied). " +
            "\nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).",
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'IntervalPropertiesFrom' && .value == 'FromSearch' } }"
        )]
        public IEnumerable<DynamicSearchConditions> DynamicVaultSearchFilters { get; set; } = new List<DynamicSearchConditions>();

        /// <summary>
        /// Assigned from a string literal, so EkPlaceholderText must accept an implicit conversion
        /// from string. In standard five-field cron, "0 0 1 * *" means minute 0, hour 0, on day 1
        /// of every month, which is midnight on the first of each month.
        /// </summary>
        [DataMember(Order = 8, Name = nameof(CronExpression))]
        [JsonConfEditor(
            Label = "Cron expression",
            DefaultValue = "0 0 1 * *",
            HelpText = "Set cron expression to create duplicates in the defined interval. " +
            "\nSee more about cron expressions on the following link: https://cron.help/"
            )]
        public EkPlaceholderText CronExpression { get; set; } = "0 0 1 * *";
    }
}
