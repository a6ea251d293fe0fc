/*
 * Wraps a configurable set of M-Files search conditions so the same configuration can both test
 * one object and search a vault. Matches evaluates the conditions in memory against a given
 * object, while Find and FindOne turn the same conditions into an MFSearchBuilder and run it
 * against the latest object versions through SearchHelpers. The extension method runs several
 * filters against the source object's vault and merges the hits into one set.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Helpers;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    public class Filter
    {
        [DataMember(Order = 1, Name = "SearchConditions")]
        [JsonConfEditor(ChildName = "Conditions", Label = "Search conditions")]
        public virtual SearchConditionsJA SearchConditions { get; set; } = new SearchConditionsJA();

        public bool Matches(ObjVerEx obj)
        {
            // A missing condition set matches nothing rather than everything.
            if (SearchConditions is null)
            {
                return false;
            }

            return SearchConditions.IsMatch(obj, true, -100);
        }

        public List<ObjVerEx> Find(Vault vault, int searchTimeoutInSeconds)
        {
            return SearchHelpers.ExecuteSearch(ConstructSearchBuilder(vault), LookIn.LatestObjVersion, searchTimeoutInSeconds);
        }

        public ObjVerEx FindOne(Vault vault, int searchTimeoutInSeconds)
        {
            return SearchHelpers.ExecuteSearchOne(ConstructSearchBuilder(vault), LookIn.LatestObjVersion, searchTimeoutInSeconds);
        }

        private MFSearchBuilder ConstructSearchBuilder(Vault vault)
        {
            var builder = new MFSearchBuilder(vault);

            // Null conditions fall back to an empty set, so the builder then carries no conditions
            // from this filter.
            var conditions = SearchConditions ?? new SearchConditionsJA();

            foreach (var x in conditions)
            {
                // Null entries from the configuration editor are skipped instead of failing the
                // whole search.
                if (x is null)
                {
                    continue;
                }

                builder.Conditions?.Add(-1, x.ToApiObject(vault));
            }

            return builder;
        }
    }

    public static class FilterExtensions
    {
        public static HashSet<ObjVerEx> ExecuteSearch(this IEnumerable<Filter> filters, ObjVerEx source, int searchTimeout = 0)
        {
            // Returns null rather than an empty set when there are no filters or no vault, so
            // callers can tell "not searched" from "found nothing".
            if (filters is null || source?.Vault is null)
            {
                return null;
            }

            var set = new HashSet<ObjVerEx>();

            foreach (var filter in filters)
            {
                // Null filters and null results add nothing; an object found by several filters is
                // kept once, as judged by the set's equality for ObjVerEx.
                var results = filter?.Find(source.Vault, searchTimeout);

                if (results is null)
                {
                    results = new List<ObjVerEx>();
                }

                foreach (var x in results)
                {
                    set.Add(x);
                }
            }

            return set;
        }
    }
}
