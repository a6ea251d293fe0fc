// The objects a ValueFromExt setting names (the trigger source, the rule's vault search result, or a search
// specified by static filters and dynamic conditions), for its callers in Fenleno.ExtensionKit.Modules.EmailNotifications/Fenleno.ExtensionKit.Modules.Reporting/Fenleno.ExtensionKit.Modules.Validator/Fenleno.ExtensionKit.Modules.SqlIntegration/Fenleno.ExtensionKit.Modules.PropertyOperations/Fenleno.ExtensionKit.Modules.ExtendedPermissions/Fenleno.ExtensionKit.Modules.HttpIntegration
// (`x.ValueFrom.GetObjects(source, vaultSearch, exclude, static, dynamic, sort)`).
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Search;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    /// <summary>
    /// Resolves a ValueFromExt choice to objects. Every public overload ends in the private
    /// GetObjects below, and no GetObjects overload returns null, only an empty list.
    /// </summary>
    public static class ValueFromExtObjects
    {
        /// <summary>The first object that a specify search (static filters, dynamic condition groups resolved on source, sort) finds.</summary>
        public static ObjVerEx GetObjectUsingSpecifySearch(this ObjVerEx source, bool excludeSource, IEnumerable<Filter> staticVaultSearchFilters,
            IEnumerable<DynamicSearchConditions> dynamicSearchFilters, VaultSearchSort specifySearchSort)
            => ValueFromExt.Specify.GetObjects(source, null, excludeSource, staticVaultSearchFilters, dynamicSearchFilters, specifySearchSort)?.FirstOrDefault();

        /// <summary>Specify search: static filter conditions and dynamic conditions (resolved on source) all AND-ed.</summary>
        public static IEnumerable<ObjVerEx> GetObjects(this ValueFromExt from, ObjVerEx triggerSource, ObjVerEx vaultSearchResult, bool excludeSourceFromVaultSearchResults,
            IEnumerable<Filter> staticVaultSearchFilters, IEnumerable<PropertyCondition> dynamicSearchFilters, VaultSearchSort specifySearchSort)
            => GetObjects(from, triggerSource, vaultSearchResult, excludeSourceFromVaultSearchResults, staticVaultSearchFilters, specifySearchSort, (builder) =>
            {
                // Null entries are skipped. Each remaining condition is added to the same builder
                // as the static filters, so all of them are combined. A null or empty list leaves
                // the static filters alone.
                foreach (var c in dynamicSearchFilters ?? Enumerable.Empty<PropertyCondition>())
                    c?.AddToSearchConditions(builder.Conditions, triggerSource);
            });

        /// <summary>Specify search: the dynamic condition groups are OR-ed (conditions inside one group AND-ed).</summary>
        public static IEnumerable<ObjVerEx> GetObjects(this ValueFromExt from, ObjVerEx triggerSource, ObjVerEx vaultSearchResult, bool excludeSourceFromVaultSearchResults,
            IEnumerable<Filter> staticVaultSearchFilters, IEnumerable<DynamicSearchConditions> dynamicSearchFilters, VaultSearchSort specifySearchSort)
        {
            var source = triggerSource; var vaultSearch = vaultSearchResult; var excludeSource = excludeSourceFromVaultSearchResults;
            var staticFilters = staticVaultSearchFilters; var sort = specifySearchSort;
            // Only groups with at least one non-null condition count. A null, empty or all-null
            // group would add nothing and match every non-deleted object allowed by the static
            // filters.
            var groups = dynamicSearchFilters?.Where(g => g?.DynamicVaultSearchConditions?.Any(c => c != null) == true).ToList() ?? new List<DynamicSearchConditions>();
            // Non-Specify choices, or no usable groups, need no merging and take a single call.
            // For example, Source with any groups returns just the trigger source.
            if (from != ValueFromExt.Specify || groups.Count == 0)
                return GetObjects(from, source, vaultSearch, excludeSource, staticFilters, sort, null);
            // Results are merged by object type and ID, keeping the first version seen. If two
            // groups both find object 12 of type 0, it appears once.
            var found = new List<ObjVerEx>();
            // There is one search per group, each with the same static filters but no sort. The
            // merged list is sorted once at the end, and the union of the per-group results gives
            // the OR.
            foreach (var g in groups)
                foreach (var o in GetObjects(from, source, vaultSearch, excludeSource, staticFilters, null, (builder) =>
                {
                    // Each condition resolves its dynamic value against the trigger source, as in
                    // the single-list overload.
                    foreach (var c in g.DynamicVaultSearchConditions)
                        c?.AddToSearchConditions(builder.Conditions, source);
                }))
                    if (!found.Any(f => f.ObjID.Type == o.ObjID.Type && f.ObjID.ID == o.ObjID.ID))
                        found.Add(o);
            // Without a sort or a vault, the list keeps group order: all hits of the first group,
            // then new hits of each later group.
            return sort == null || source?.Vault == null ? found : sort.SortSearchResults(found, source.Vault).ToList();
        }

        /// <summary>
        /// Source and VaultSearch just wrap the given object, and Specify builds and runs the
        /// search. A null sort keeps the search's own order.
        /// </summary>
        private static IEnumerable<ObjVerEx> GetObjects(ValueFromExt from, ObjVerEx source, ObjVerEx vaultSearch, bool excludeSource,
            IEnumerable<Filter> staticFilters, VaultSearchSort sort, System.Action<MFSearchBuilder> addDynamic)
        {
            switch (from)
            {
                case ValueFromExt.Source:
                    return source == null ? new List<ObjVerEx>() : new List<ObjVerEx> { source };
                case ValueFromExt.VaultSearch:
                    return vaultSearch == null ? new List<ObjVerEx>() : new List<ObjVerEx> { vaultSearch };
                case ValueFromExt.Specify:
                    // The vault is needed both for the builder and for converting stored
                    // conditions. Without it, the result is empty instead of an error.
                    if (source?.Vault == null)
                        return new List<ObjVerEx>();
                    var builder = new MFSearchBuilder(source.Vault);
                    // Deleted objects are left out of every Specify search.
                    builder.Deleted(false);
                    foreach (var filter in staticFilters ?? Enumerable.Empty<Filter>())
                        foreach (var x in filter?.SearchConditions ?? Enumerable.Empty<MFiles.VAF.Configuration.JsonAdaptor.SearchConditionJA>())
                            if (x != null)
                                builder.Conditions.Add(-1, x.ToApiObject(source.Vault));
                    // Dynamic conditions are added after the static ones. The delegate is null on
                    // the single-call path, so then only the static filters apply.
                    addDynamic?.Invoke(builder);
                    IEnumerable<ObjVerEx> results = builder.FindEx() ?? new List<ObjVerEx>();
                    // The source is removed after the search by type and ID, so any version of it
                    // is dropped, and this happens before sorting.
                    if (excludeSource)
                        results = results.Where(o => !(o.ObjID.Type == source.ObjID.Type && o.ObjID.ID == source.ObjID.ID));
                    // ToList runs the deferred exclude filter here, so callers get a fixed list.
                    return (sort == null ? results : sort.SortSearchResults(results, source.Vault)).ToList();
                default:
                    // Any other enum value yields an empty list.
                    return new List<ObjVerEx>();
            }
        }
    }
}
