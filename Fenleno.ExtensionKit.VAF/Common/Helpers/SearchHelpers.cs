/*
 * Adds helpers around the M-Files search builder and configured search lists: typed property
 * conditions, running searches with a look-in mode and timeout, and merging or picking results.
 * PropertyExt reads the property definition's data type and routes the value to the lookup,
 * multi-select lookup or plain property condition. The Search overloads run each search in turn
 * and union the results into one set, while the VaultSearch overload returns the first match.
 * HasAnyPropChangedAfterDateTime walks version history to compare the version just before a given
 * time with the latest one.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Search;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.VAF.Common.Helpers
{
    public static partial class SearchHelpers
    {
        public static MFSearchBuilder PropertyExt(this MFSearchBuilder sb, MFIdentifier property, TypedValue tv)
        {
            if (sb == null) return null;
            // Null, uninitialized or empty values add no condition and return the builder
            // unchanged, so callers can chain this without checking the value first.
            if (tv == null || tv.IsUninitialized() || tv.IsNULL() || tv.IsEmpty()) return sb;
            var id = sb.Vault.ResolveID(typeof(PropertyDef), property);
            var propDef = sb?.Vault?.PropertyDefOperations?.GetPropertyDef(id);
            // A missing definition returns null rather than the builder, which breaks any chained
            // calls that follow.
            if (propDef == null) return null;
            // Lookup types need IDs rather than the raw typed value, so the definition's data type
            // picks the overload.
            if (propDef.DataType == MFDataType.MFDatatypeLookup)
            {
                sb.LookupProperty(property, tv.GetLookupID());
            }
            else if (propDef.DataType == MFDataType.MFDatatypeMultiSelectLookup)
            {
                sb.MultiSelectLookupProperty(property, tv.GetLookupIds()?.ToArray());
            }
            else
            {
                sb.Property(property, propDef.DataType, tv);
            }
            return sb;
        }

        public static MFSearchBuilder MultiSelectLookupProperty(this MFSearchBuilder sb, MFIdentifier property, params int[] lookupIds)
        {
            if (sb == null) return null;
            sb.Property(property, MFDataType.MFDatatypeMultiSelectLookup, lookupIds);
            return sb;
        }

        public static MFSearchBuilder LookupProperty(this MFSearchBuilder sb, MFIdentifier property, int lookupId)
        {
            if (sb == null) return null;
            sb.Property(property, MFDataType.MFDatatypeLookup, lookupId);
            return sb;
        }

        public static List<ObjVerEx> ExecuteSearch(this MFSearchBuilder search, LookIn lookIn, int searchTimeoutInSeconds)
        {
            if (search == null) return new List<ObjVerEx>();
            // AllObjVersions searches every version; any other LookIn value returns only the
            // latest visible version.
            return search.FindEx(
                                lookIn == LookIn.AllObjVersions ? MFSearchFlags.MFSearchFlagLookInAllVersions : MFSearchFlags.MFSearchFlagReturnLatestVisibleVersion,
                                false, 0, searchTimeoutInSeconds);
        }

        public static ObjVerEx ExecuteSearchOne(this MFSearchBuilder search, LookIn lookIn, int searchTimeoutInSeconds)
        {
            if (search == null) return null;
            // For the single-result search, any LookIn other than AllObjVersions disables
            // relevancy ranking instead of asking for the latest visible version.
            return search.FindOneEx(
                                    lookIn == LookIn.AllObjVersions ? MFSearchFlags.MFSearchFlagLookInAllVersions : MFSearchFlags.MFSearchFlagDisableRelevancyRanking,
                                    searchTimeoutInSeconds);
        }


        /// <summary>
        /// A null list returns null, while an empty list returns an empty set. Null searches are
        /// skipped, and duplicates collapse according to ObjVerEx equality.
        /// </summary>
        public static HashSet<ObjVerEx> Find(this IEnumerable<Search> searches, ObjVerEx source, int searchTimeout, bool excludeSource)
        {
            if (searches == null) return null;
            var results = new HashSet<ObjVerEx>();
            foreach (var s in searches)
            {
                var res = s?.Find(source, null, searchTimeout, excludeSource);

                if (res != null)
                {
                    foreach (var r in res)
                    {
                        results.Add(r);
                    }
                }
            }
            return results;
        }

        public static HashSet<ObjVerEx> Find(this IEnumerable<Search> searches, Vault vault, int searchTimeout)
        {
            if (searches == null) return null;
            var results = new HashSet<ObjVerEx>();
            foreach (var s in searches ?? new List<Search>())
            {
                var res = s?.Find(vault, null, searchTimeout);

                if (res != null)
                {
                    foreach (var r in res)
                    {
                        results.Add(r);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// List order sets priority: the first non-null condition that matches supplies the result.
        /// Returns null when nothing matches.
        /// </summary>
        public static ObjVerEx Find(this IEnumerable<VaultSearch> searchConditions, VaultSearchSort sort, int searchTimeoutInSeconds, ObjVerEx obj)
        {
            if (searchConditions == null) return null;
            foreach (var s in searchConditions)
            {
                if (s == null) continue;
                if (s.IsVaultSearchResultMatched(obj, sort, searchTimeoutInSeconds, out var res))
                    return res;
            }
            return null;
        }

        public static bool HasAnyPropChangedAfterDateTime(this ObjVerEx obj, IEnumerable<int> props, DateTime dateTime)
        {
            try
            {
                var propListFiltered = props?.ToList() ?? new List<int>();
                // A null or empty property list counts as changed and returns true.
                if (!propListFiltered.Any()) return true;
                // Versions go in ascending order, so the loop stops at the earliest version
                // modified at or after dateTime. For example, with versions 1 to 5 where version 3
                // is the first such version, version 2 becomes the baseline and is compared with
                // version 5.
                var objHistory = obj.History.OrderBy(v => v.Version) ?? Enumerable.Empty<ObjVerEx>();
                // Stays null when no version was modified at or after dateTime, and in that case
                // null is passed as the baseline.
                ObjVerEx objPrevVersion = null;
                foreach (var o in objHistory)
                {
                    if (
                        o.GetProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModified)
                        .GetValue<DateTime>() >= dateTime)
                    {
                        objPrevVersion = o.PreviousVersion;
                        break;
                    }
                }
                var curObjLastVersion = objHistory.LastOrDefault();
                return HasAnyPropertyChanged(objPrevVersion, curObjLastVersion, propListFiltered);
            }
            catch(Exception)
            {
                // Any exception while reading history or properties is reported as no change.
                return false;
            }
        }
    }
}
