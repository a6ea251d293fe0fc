/*
 * Implements "one of" on top of ContainOperator, replacing only the lookup comparisons; single
 * lookups match on equal IDs and multi-select lookups match on any shared ID.
 */
using MFiles.VAF.Extensions.PropertyConditions;
using MFiles.VAF.Extensions.PropertyConditions.OperatorModifiers;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Operators
{
    /// <summary>
    /// "One of" operator.
    /// </summary>
    public class OneOfOperator
        : ContainOperator
    {
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            int? tv1LookupId = tv1?.GetLookupId();
            int? tv2LookupId = tv2?.GetLookupId();
            // Two nulls compare equal as int?, so a missing lookup on both sides counts as a
            // match.
            return tv1LookupId == tv2LookupId;
        }

        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            List<int> tv1LookupIds = tv1?.GetLookupIds()?.ToList();
            List<int> tv2LookupIds = tv2?.GetLookupIds()?.ToList();

            if (tv1LookupIds == null && tv2LookupIds == null) return true;
            if (tv1LookupIds == null || tv2LookupIds == null) return false;
            if ((tv1LookupIds.Any() || tv2LookupIds.Any()) && (!tv1LookupIds.Any() || !tv2LookupIds.Any())) return false;

            // Two empty lists reach here and pass through !tv1LookupIds.Any(); otherwise one
            // common ID suffices, as with tv1 [1,4] and tv2 [4,8].
            return !tv1LookupIds.Any() || tv1LookupIds.Intersect(tv2LookupIds).Any();
        }
    }
}
