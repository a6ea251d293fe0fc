/*
 * Describes how the template object, and the file inside it, are located. TemplateType selects the
 * lookup, and ShowWhen rules reveal only the members belonging to that lookup: the static object,
 * the reference on the source, or the search filters and sort. The filename wildcard applies to
 * every lookup. GetTemplateFilenameWildcard expands it against an object and falls back to "*", so
 * its result is never blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Placeholders;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Modules.WordWriter.Enums;
using Fenleno.ExtensionKit.Common.Config.Common.Target;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config
{
    using Fenleno.ExtensionKit.Common;
    using MFiles.VAF.Configuration;

    [DataContract]
    public class Template
    {
        /// <summary>
        /// The ShowWhen rules below compare this value by its enum name. Renaming StaticObject,
        /// ReferenceOnSource or SearchResult would therefore leave their dependent fields hidden.
        /// </summary>
        [DataMember(Order = 1, Name = "TemplateType")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Template",
            DefaultValue = TemplateType.Source,
            HelpText = "Controls how template object is found: source object, by reference on source object, statically or by search. \n" +
                       "Note that template can be any arbitrary object, it does not need to be marked as template."
        )]
        public TemplateType TemplateType { get; set; }

        /// <summary>
        /// Shown only for StaticObject. Three members share Order 2 (this one, TemplateProperty and
        /// VaultSearchFilters), but each belongs to a different TemplateType, so at most one is
        /// shown at a time. Orders 3 and 4 are shared in the same way.
        /// </summary>
        [DataMember(Order = 2, Name = "TemplateObject")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Template object",
            HelpText = "Static template object selector.",
            Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'TemplateType' && .value == 'StaticObject') } }"
        )]
        public ObjectPicker TemplateObject { get; set; }

        /// <summary>
        /// Shown only for ReferenceOnSource. MFPropertyDef lets the editor pick a property
        /// definition and, with AllowEmpty, leave it unset.
        /// </summary>
        [DataMember(Order = 2, Name = "TemplateProperty")]
        [MFPropertyDef(AllowEmpty = true, Required = false)]
        [JsonConfEditor(
            Label = "Template property",
            HelpText = "Template reference on source object. \nIf multiple objects are referenced, each will be used as template for new object creation.",
            Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'TemplateType' && .value == 'ReferenceOnSource') } }"
        )]
        public MFIdentifier TemplateProperty { get; set; }

        /// <summary>
        /// Stored under the key "ReferenceDirection", although the property is named Direction. It
        /// applies only to ReferenceOnSource, where it says which side holds the reference.
        /// </summary>
        [DataMember(Order = 3, Name = "ReferenceDirection")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = CopyDirection.Direct,
            Label = "Reference Direction",
            Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'TemplateType' && .value == 'ReferenceOnSource') } }",
            HelpText = "Type of reference between source and template object. Direct is when source object references template object, indirect is when template object references the source object."
        )]
        public CopyDirection Direction { get; set; }

        /// <summary>
        /// Optional extra conditions for the ReferenceOnSource lookup. The editor default is null,
        /// meaning no extra conditions are configured.
        /// </summary>
        [DataMember(Order = 4, Name = "FilterConditions")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = null,
            Label = "Filter Conditions",
            Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'TemplateType' && .value == 'ReferenceOnSource') } }",
            HelpText = "Optional search conditions used to find the template object."
        )]
        public SearchConditionsJA FilterConditions { get; set; }

        /// <summary>
        /// Stored under the key "VaultSearchFilters", while the property is named
        /// StaticVaultSearchFilters. It is shown only for SearchResult and has no initializer, so
        /// it is null when unset.
        /// </summary>
        [DataMember(Order = 2, Name = "VaultSearchFilters")]
        [JsonConfEditor(
            IsRequired = false,
            ChildName = "Static search filter",
            Label = "Static search filters",
            HelpText = "Static vault search filters. " +
                       "\nMultiple search filters are combined with OR operator (at least one must be satisfied). " +
                       "\nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).",
            Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'TemplateType' && .value == 'SearchResult') } }"
        )]
        public IEnumerable<Filter> StaticVaultSearchFilters { get; set; }

        /// <summary>
        /// Shown only for SearchResult, next to the static filters. Like them it has no
        /// initializer, so an unset list is null rather than empty.
        /// </summary>
        [DataMember(Order = 3, Name = "DynamicVaultSearchFilters")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = null,
            ChildName = "Dynamic search filter",
            Label = "Dynamic search filters",
            HelpText = "Dynamic vault search filters. Dynamic expressions in these filters will be resolved from trigger source. " +
                       "\nMultiple search filters are combined with OR operator (at least one must be satisfied). " +
                       "\nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied). " +
                       "\nIf static search filters are not set, then it is mandatory to include target class condition in dynamic search filters.",
            Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'TemplateType' && .value == 'SearchResult') } }"
        )]
        public IEnumerable<DynamicSearchConditions> DynamicSearchFilters { get; set; }

        [DataMember(Order = 4, Name = "SpecifySearchSort")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Search results sort",
            HelpText = "Sort search results.",
            Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'TemplateType' && .value == 'SearchResult') } }"
        )]
        public VaultSearchSort SpecifySearchSort { get; set; }

        /// <summary>
        /// Shown for every TemplateType. The data member is marked required for serialization,
        /// while the editor lets it be left empty. Empty or whitespace expansions are handled by
        /// GetTemplateFilenameWildcard.
        /// </summary>
        [DataMember(Order = 5, Name = "TemplateFilenameWildcard", IsRequired = true)]
        [JsonConfEditor(
            Label = "Template filename wildcard",
            IsRequired = false,
            HelpText = "Template filename wildcard used to select file from template object."
        )]
        public EkPlaceholderText TemplateFilenameWildcard { get; set; }

        /// <summary>
        /// The wildcard as written, with placeholders unexpanded. It is computed on each read and
        /// excluded from serialization, so it never reaches the stored configuration.
        /// </summary>
        [IgnoreDataMember]
        public string TemplateFilenameWildcardRaw => TemplateFilenameWildcard.ToRawText();

        /// <summary>
        /// Expands placeholders against obj. The pattern match accepts only a non-null result and
        /// the whitespace check rejects blanks; both of those cases fall back to "*". Example: an
        /// expansion of "Spec_*.docx" is returned as is, while "" or "   " yields "*".
        /// </summary>
        public string GetTemplateFilenameWildcard(ObjVerEx obj) => TemplateFilenameWildcard.ExpandTextSafe(obj) is { } x && !string.IsNullOrWhiteSpace(x) ? x : "*";
    }
}
