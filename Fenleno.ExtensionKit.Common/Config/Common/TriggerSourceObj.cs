/*
 * Describes which objects may trigger an event: object type, class, workflow, state and search
 * filters, plus whether any historical version may match. IsMatch checks objects already in
 * memory, and FindFirst and Find turn the same definition into vault searches. Both paths apply
 * the same rule: a null or unresolved identifier places no restriction, and a resolved one must
 * equal the object's value. IsSet guards both search methods, so an empty definition searches
 * nothing and returns null. GetSearchConditions builds the searches lazily, and SearchHelpers runs
 * them with the configured LookIn and timeout.
 */
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    using MFiles.VAF.Common;
    using MFiles.VAF.Configuration;
    using MFiles.VAF.Extensions;
    using MFilesAPI;
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
    using Fenleno.ExtensionKit.Common.Helpers;

    /// <summary>
    /// Data for objects that may trigger event
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(ObjType))]
    public class TriggerSourceObj
    {
        /// <summary>
        /// When empty or unresolved, GetSelectedObjTypes falls back to every object type in the
        /// vault, so searches span all types.
        /// </summary>
        [DataMember(Order = 100, Name = "ObjType")]
        [MFObjType(AllowEmpty = true)]
        [JsonConfEditor(Label = "Object Type")]
        public virtual MFIdentifier ObjType { get; set; }

        /// <summary>
        /// The substructure reference limits the class choices in the editor to the sibling ObjType
        /// value.
        /// </summary>
        [DataMember(Order = 101, Name = "Class")]
        [MFSubstructureReference(FilterReferencePath = ".parent._children{.key == 'ObjType' }")]
        [MFClass(AllowEmpty = true)]
        [JsonConfEditor(Label = "Class")]
        public MFIdentifier Class { get; set; }

        [DataMember(Order = 102, Name = "Workflow")]
        [MFWorkflow(AllowEmpty = true)]
        [JsonConfEditor(Label = "Workflow")]
        public MFIdentifier Workflow { get; set; }

        /// <summary>
        /// The substructure reference limits the state choices in the editor to the sibling
        /// Workflow value.
        /// </summary>
        [DataMember(Order = 103, Name = "State")]
        [MFState(AllowEmpty = true)]
        [MFSubstructureReference(FilterReferencePath = ".parent._children{.key == 'Workflow' }")]
        [JsonConfEditor(Label = "State")]
        public virtual MFIdentifier State { get; set; }

        /// <summary>
        /// The list defaults to empty, so no filter applies. In IsVersionExactMatch, one matching
        /// filter is enough. In GetSearchConditions, each filter becomes its own search.
        /// </summary>
        [DataMember(Order = 104, Name = "SearchConditionFilters")]
        [JsonConfEditor(
            Label = "Search filters",
            ChildName = "Filter",
            HelpText = "Optional search filters that the object must match. Multiple filters are combined with OR operator."
        )]
        public IEnumerable<Filter> FilterConditions
        {
            get;
            set;
        } = new List<Filter>();

        [DataMember(Order = 105, Name = "DynamicSearchConditionFilters")]
        [JsonConfEditor(
            Label = "Dynamic search filters",
            ChildName = "Dynamic search filter",
            HelpText = "Optional dynamic search filters that the object must match. Multiple filters are combined with OR operator."
        )]
        public IEnumerable<PropertyConditionExt> DynamicFilterConditions
        {
            get;
            set;
        } = new List<PropertyConditionExt>();

        /// <summary>
        /// The editor keeps this hidden and shows it only when search filters, workflow or state
        /// are set. AllObjVersions makes IsMatch walk the object's history, and the value is also
        /// passed to every search.
        /// </summary>
        [DataMember(Order = 106, Name = "LookIn")]
        [JsonConfEditor(
            Label = "Look in",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent._children{(.key == 'SearchConditionFilters' && .value != 'null') || (.key == 'Workflow' && .value != 'null') || (.key == 'State' && .value != 'null' )}",
            DefaultValue = LookIn.LatestObjVersion,
            HelpText = "Whether source object must match the specified conditions in current version, or in any version in history."
        )]
        public virtual LookIn LookIn { get; set; }

        /// <summary>
        /// Whether object is a match
        /// </summary>
        /// <param name="source">Current source object</param>
        /// <returns>Whether object matches the definition</returns>
        public bool IsMatch(ObjVerEx source)
        {
            try
            {
                if (source is null)
                    return false;

                if (LookIn == LookIn.AllObjVersions)
                {
                    // If History is null, only the given version is checked, as a one-item list.
                    var versions = source.History;

                    if (versions is null)
                    {
                        versions = new List<ObjVerEx>();

                        (versions as List<ObjVerEx>).Add(source);
                    }

                    // Returns on the first matching version. For example, an object whose older
                    // version was in the configured state matches even though its latest version
                    // is not.
                    foreach (ObjVerEx version_objVerEx in versions)
                    {
                        if (IsVersionExactMatch(version_objVerEx))
                        {
                            return true;
                        }
                    }


                    return false;
                }

                // Any other LookIn value checks only the version passed in.
                return IsVersionExactMatch(source);
            }
            catch (Exception)
            {
                // Any exception from reading history, properties or filters is reported as no
                // match and is not passed on.
                return false; ;
            }
        }

        /// <summary>
        /// Checks type, class, workflow and state in order, returning false at the first resolved
        /// identifier that differs. Filters are evaluated only after all four pass.
        /// </summary>
        protected virtual bool IsVersionExactMatch(ObjVerEx source)
        {
            if (ObjType is not null && ObjType.IsResolved)
            {
                if (source.Type != ObjType.ID)
                {
                    // wrong object
                    return false;
                }
            }

            if (Class is not null && Class.IsResolved)
            {
                if (source.Class != Class.ID)
                {
                    // wrong object class
                    return false;
                }
            }

            if (Workflow is not null && Workflow.IsResolved)
            {
                if (source.Workflow != Workflow.ID)
                {
                    // wrong object workflow
                    return false;
                }
            }

            if (State is not null && State.IsResolved)
            {
                if (source.State != State.ID)
                {
                    // wrong object state
                    return false;
                }
            }

            if (FilterConditions is not null)
            {
                if (FilterConditions.Any())
                {
                    // OR semantics. A null filter counts as no match. So does a filter with null
                    // SearchConditions, because the null bool? is not true. A filter with an empty
                    // condition list matches, because returnIfNoConditions is true. For example,
                    // filters [null, F] where F matches give true, while [null] alone gives false.
                    return FilterConditions.Any(c =>
                    {
                        if (c is null)
                        {
                            return false;
                        }

                        bool? isMatch = c.SearchConditions?.IsMatch(source, returnIfNoConditions: true);

                        return isMatch == true;
                    });
                }
            }

            // Reached when every resolved identifier matched and the filter list is null or empty.
            return true;
        }

        /// <summary>
        /// Whether props are set
        /// </summary>
        /// <returns>Whether object def is considered set</returns>
        public bool IsSet()
        {
            // One resolved identifier is enough to count the definition as set.
            if (
                ObjType is not null && ObjType.IsResolved
                ||
                Class is not null && Class.IsResolved
                ||
                Workflow is not null && Workflow.IsResolved
                ||
                State is not null && State.IsResolved
            )
            {
                return true;
            }

            // A non-empty filter list counts as set even if its entries are null.
            if (FilterConditions is not null)
            {
                if (FilterConditions.Any())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Find first match for object def.
        /// </summary>
        /// <param name="vault">Current vault</param>
        /// <param name="searchTimeoutInSeconds">Search timeout in seconds</param>
        /// <returns>Object that definition matches, or null if not found.</returns>
        public ObjVerEx FindFirst(Vault vault, int searchTimeoutInSeconds)
        {
            // Returning early prevents an unrestricted search across every object type.
            if (!IsSet())
            {
                return null;
            }

            // The searches are generated lazily, so no further searches are built or run once one
            // returns a result. For example, an unresolved ObjType with three vault types and two
            // filters gives up to six searches, stopping at the first hit.
            var searches = GetSearchConditions(vault) ?? new List<MFSearchBuilder>();
            foreach (var search in searches)
            {
                ObjVerEx searchResults = null;

                if (search is not null)
                {
                    // Null entries in the sequence are skipped.
                    searchResults = SearchHelpers.ExecuteSearchOne(search, this.LookIn, searchTimeoutInSeconds);
                }

                if (searchResults is not null)
                {
                    return searchResults;
                }
            }

            return null;
        }

        /// <summary>
        /// Find all matches for object def.
        /// </summary>
        /// <param name="vault">Current vault</param>
        /// <param name="searchTimeoutInSeconds">Search timeout in seconds</param>
        /// <returns>Objects that definition matches, or null if there is nothing to search.</returns>
        public HashSet<ObjVerEx> Find(Vault vault, int searchTimeoutInSeconds)
        {
            if (!IsSet())
            {
                return null;
            }

            // Returns null when no search can be built. An empty set instead means the searches
            // ran and found nothing.
            var searches = GetSearchConditions(vault);
            if (
                searches is null
                ||
                !searches.Any()
            )
            {
                return null;
            }

            // Merges the results of every search into one set, so the OR across filters and object
            // types becomes a union.
            var result = new HashSet<ObjVerEx>();

            foreach (var search in (searches ?? new List<MFSearchBuilder>()))
            {
                List<ObjVerEx> searchResults = null;

                if (search is not null)
                {
                    searchResults = SearchHelpers.ExecuteSearch(search, this.LookIn, searchTimeoutInSeconds);
                }

                // A null result from a search is treated as an empty list.
                searchResults = searchResults ?? new List<ObjVerEx>();
                foreach (var searchResult in searchResults)
                {
                    result.Add(searchResult);
                }
            }

            return result;
        }

        /// <summary>
        /// Yields one search per selected object type when there are no filters. Otherwise it
        /// yields one search per object type and filter pair. Each combined search holds the base
        /// conditions followed by that filter's conditions, so the OR between filters comes from
        /// running separate searches.
        /// </summary>
        protected virtual IEnumerable<MFSearchBuilder> GetSearchConditions(Vault vault)
        {
            foreach (var objectType in GetSelectedObjTypes(vault) ?? new List<int>())
            {
                MFSearchBuilder baseSearch = GetBaseSearchConditions(vault, objectType);
                // With no filters, the base search is yielded as it is, even if null. The callers
                // skip null searches.
                if (FilterConditions is null || !FilterConditions.Any())
                {
                    yield return baseSearch;
                    continue;
                }

                if (baseSearch is null)
                {
                    continue;
                }

                // combine base search conditions with each filter in filter conditions

                foreach (var filter in FilterConditions)
                {
                    // new search to combine base and filter
                    MFSearchBuilder search = new MFSearchBuilder(vault);

                    // add all base conditions
                    foreach (SearchCondition searchCondition in baseSearch?.Conditions?.Cast<SearchCondition>() ?? new List<SearchCondition>())
                    {
                        // In the M-Files API collections, index -1 appends the condition at the
                        // end.
                        search?.Conditions?.Add(-1, searchCondition);
                    }

                    // append filter options
                    foreach (var filterCondition in filter?.SearchConditions?.ToList() ?? new List<MFiles.VAF.Configuration.JsonAdaptor.SearchConditionJA>())
                    {
                        if (filterCondition is not null)
                        {
                            // Converts each configured JSON search condition into an API condition
                            // for this vault.
                            search?.Conditions?.Add(-1, filterCondition.ToApiObject(vault));
                        }
                    }

                    yield return search;
                }
            }
        }

        /// <summary>
        /// Returns a single-item list for a resolved ObjType. Otherwise it returns the IDs of every
        /// non-null object type in the vault. If the vault or its object types are unavailable, it
        /// returns null, which makes GetSearchConditions yield nothing.
        /// </summary>
        private List<int> GetSelectedObjTypes(Vault vault)
        {
            if (ObjType is not null && ObjType.IsResolved)
            {
                return new List<int>() { ObjType.ID };
            }

            if (vault is null)
                return null;

            var objectTypeOperations = vault.ObjectTypeOperations;
            if (objectTypeOperations is null)
                return null;

            ObjTypes allObjTypes = objectTypeOperations.GetObjectTypes();
            if (allObjTypes is null)
                return null;

            return allObjTypes.Cast<ObjType>()
                .Where(ot => ot != null)
                .Select(ot => ot.ID)
                .ToList();
        }

        private MFSearchBuilder GetBaseSearchConditions(Vault vault, int objType)
        {
            // Excludes deleted objects, then adds conditions that mirror the checks in
            // IsVersionExactMatch: object type always, and class, workflow and state only when
            // resolved.
            var search = new MFSearchBuilder(vault)
                .Deleted(false)
            ;

            search?.ObjType(objType);

            if (Class is not null && Class.IsResolved)
            {
                search?.Class(Class.ID);
            }

            if (Workflow is not null && Workflow.IsResolved)
            {
                // Workflow and state are matched through the built-in lookup properties, not
                // through dedicated builder methods.
                search?.Property(
                    MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow,
                    MFDataType.MFDatatypeLookup,
                    Workflow.ID
                );
            }

            if (State is not null && State.IsResolved)
            {
                search?.Property(
                    MFBuiltInPropertyDef.MFBuiltInPropertyDefState,
                    MFDataType.MFDatatypeLookup,
                    State.ID
                );
            }

            return search;
        }
    }
}
