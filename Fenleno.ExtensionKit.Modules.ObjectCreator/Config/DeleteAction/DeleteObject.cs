/*
 * Holds the settings for one delete action, read and written by data-contract serialization and
 * edited in the configuration editor through the JsonConfEditor attributes. DeletionType is the
 * switch. Most other members are hidden, and ShowWhen expressions show them only when the sibling
 * DeletionType value equals a given member name, so each deletion type reveals its own group of
 * settings for finding objects. DestroyObjects and the reference-removal members describe what
 * happens to the found objects and to references that point at them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Enums;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using PropertySetters = Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;


namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Config.DeleteAction
{
    /// <summary>
    /// With DataContract, only members marked DataMember are serialized, each under its Name key.
    /// Renaming a property is harmless, but changing a Name breaks stored configurations.
    /// </summary>
    [DataContract]
    public class DeleteObject
    {
        /// <summary>
        /// No initializer is needed for the Source default: Source is the first member of
        /// DeletionType, so an unset value is already Source, which matches the editor's
        /// DefaultValue.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(DeletionType))]
        [JsonConfEditor(IsRequired = false, Label = "Deletion type", DefaultValue = DeletionType.Source, HelpText =
            "Controls how objects for deletion are found: \nstatically, by reference, or by search. \n\nNote: Source object can only be deleted when Execution mode is set to Background or BackgroundTransaction.")]
        public DeletionType DeletionType { get; set; }

        /// <summary>
        /// Stored under the key "StaticObject" rather than the property name, and shown only when
        /// DeletionType is StaticObject. The ShowWhen strings compare against enum member names, so
        /// renaming a DeletionType member silently hides these fields.
        /// </summary>
        [DataMember(Order = 2, Name = "StaticObject")]
        [JsonConfEditor(IsRequired = false, Label = "Static object", HelpText = "Static object selector.",
                        Hidden = true,
                        ShowWhen = ".parent{ ._children{ (.key == 'DeletionType' && .value == 'StaticObject') } }")]
        public ObjectPicker TemplateObject { get; set;}

        /// <summary>
        /// AllowEmpty lets the editor accept an unset property. This member and the next two are
        /// shown only for the Reference deletion type.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(ReferenceProperty))]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        [JsonConfEditor(Label = "Reference property", HelpText =
            "Reference on source object. Or on object for deletion when indirect direction is used. \nIf multiple objects are referenced, each will be deleted.", 
                        Hidden = true,
                        ShowWhen = ".parent{._children{ (.key == 'DeletionType' && .value == 'Reference') } }")]
        public MFIdentifier ReferenceProperty { get; set; }

        /// <summary>
        /// Direct means the property sits on the source and points at the targets. Indirect means
        /// the targets point back at the source, and then ReferenceProperty is read on the object
        /// being deleted.
        /// </summary>
        [DataMember(Order = 3, Name = "ReferenceDirection")]
        [JsonConfEditor(IsRequired = false, DefaultValue = CopyDirection.Direct, Label = "Reference Direction", Hidden = true,
                        ShowWhen = ".parent{._children{ (.key == 'DeletionType' && .value == 'Reference') } }",
                        HelpText = "Type of reference between source and target objects. Direct is when source object references target objects, indirect is when target objects reference the source object.")]
        public CopyDirection Direction { get; set; }

        /// <summary>
        /// Null by default, meaning no extra conditions narrow the referenced objects.
        /// </summary>
        [DataMember(Order = 4, Name = nameof(FilterConditions))]
        [JsonConfEditor(IsRequired = false, DefaultValue = null, Label = "Filter Conditions", Hidden = true,
                        ShowWhen = ".parent{._children{ (.key == 'DeletionType' && .value == 'Reference') } }",
                        HelpText = "Optional search conditions used to find the object for deletion.")]
        public SearchConditionsJA FilterConditions { get; set; }

        /// <summary>
        /// Stored under "VaultSearchFilters". Filters in the list are ORed and conditions inside
        /// one filter are ANDed, so two filters with two conditions each match objects that satisfy
        /// either pair.
        /// </summary>
        [DataMember(Order = 5, Name = "VaultSearchFilters")]
        [JsonConfEditor(IsRequired = false, ChildName = "Static search filter", Label = "Static search filters",
                        HelpText = "Static vault search filters. \nMultiple search filters are combined with OR operator (at least one must be satisfied). \nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).",
                        Hidden = true,
                        ShowWhen = ".parent{._children{ (.key == 'DeletionType' && .value == 'SearchResult') } }")]
        public IEnumerable<Filter> StaticVaultSearchFilters { get; set; } = null;

        /// <summary>
        /// Expressions are resolved against the trigger source. Without static filters, these
        /// filters must carry the target class condition.
        /// </summary>
        [DataMember(Order = 6, Name = "DynamicVaultSearchFilters")]
        [JsonConfEditor(IsRequired = false, DefaultValue = null, ChildName = "Dynamic search filter", Label = "Dynamic search filters",
                        HelpText = "Dynamic vault search filters. Dynamic expressions in these filters will be resolved from trigger source. \nMultiple search filters are combined with OR operator (at least one must be satisfied). \nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied). \nIf static search filters are not set, then it is mandatory to include target class condition in dynamic search filters.",
                        Hidden = true,
                        ShowWhen = ".parent{._children{ (.key == 'DeletionType' && .value == 'SearchResult') } }")]
        public IEnumerable<PropertySetters.DynamicSearchConditions> DynamicSearchFilters { get; set; } = null;

        /// <summary>
        /// Null means no sort is specified for the search results.
        /// </summary>
        [DataMember(Order = 7, Name = nameof(SpecifySearchSort))]
        [JsonConfEditor(IsRequired = false, Label = "Search results sort", HelpText = "Sort search results.",
                        Hidden = true,
                        ShowWhen = ".parent{._children{ (.key == 'DeletionType' && .value == 'SearchResult') } }")]
        public VaultSearchSort SpecifySearchSort { get; set; } = null;

        /// <summary>
        /// Matters when the search conditions could also match the source object itself.
        /// </summary>
        [DataMember(Order = 8, Name = nameof(ExcludeSourceFromVaultSearchResults))]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Exclude source from search results",
                        HelpText = "Whether to exclude source object from vault search results.",
                        Hidden = true,
                        ShowWhen = ".parent{._children{ (.key == 'DeletionType' && .value == 'SearchResult') } }")]
        public bool ExcludeSourceFromVaultSearchResults { get; set; } = false;

        /// <summary>
        /// Has no ShowWhen, so it is visible for every deletion type. False means the objects are
        /// deleted but not destroyed.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(DestroyObjects))]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Destroy objects", HelpText = "When set to true, objects for deletion will be permanently destroyed.")]
        public bool DestroyObjects { get; set; } = false;

        /// <summary>
        /// Stored as "RemoveObjectReferenceFromSource" although the property is named
        /// RemoveObjectRefFromSource. It is shown for every deletion type except Source.
        /// </summary>
        [DataMember(Order = 11, Name = "RemoveObjectReferenceFromSource")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        [JsonConfEditor(Label = "Remove deleted object reference from source",
                        IsRequired = false, HelpText = "Remove deleted object reference from property on source object.",
                        Hidden = true,
                        ShowWhen = ".parent{._children{.key == 'DeletionType' && (.value == 'Reference' || .value == 'VaultSearch' || .value == 'StaticObject' || .value == 'SearchResult') } }")]
        public MFIdentifier RemoveObjectRefFromSource { get; set; }

        /// <summary>
        /// Uses the opposite pattern to its siblings: it is visible by default and hidden by
        /// HideWhen only when DeletionType is VaultSearch.
        /// </summary>
        [DataMember(Order = 12, Name = nameof(RemoveObjectReferenceFromVaultSearchResult))]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        [JsonConfEditor(IsRequired = false, Label = "Remove deleted object reference from vault search result",
                        HelpText = "Remove deleted object reference from property on vault search result object.",
                        Hidden = false, HideWhen = ".parent{._children{.key == 'DeletionType' && .value == 'VaultSearch' } }")]
        public MFIdentifier RemoveObjectReferenceFromVaultSearchResult { get; set; }

        /// <summary>
        /// Always visible, and null means no search for referencing objects is configured. Each
        /// object this search finds has the deleted reference removed from the named property.
        /// </summary>
        [DataMember(Order = 13, Name = nameof(RemoveObjectReferenceFromSpecifiedSearch))]
        [JsonConfEditor(IsRequired = false, Label = "Remove deleted object reference from search results",
                        HelpText = "Conditions for finding objects that contain a reference to a deleted object.\nIf multiple objects are found, the deleted object reference will be removed from the specified property on each.")]
        public ReferenceFromSearch RemoveObjectReferenceFromSpecifiedSearch { get; set; } = null;
    }
}
