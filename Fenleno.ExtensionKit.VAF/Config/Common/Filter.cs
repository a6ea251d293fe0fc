/*
 * Runs a configured M-Files search against the latest object versions. Find and FindOne each build
 * a fresh MFSearchBuilder through ConstructSearchBuilder and hand it, with the caller's timeout in
 * seconds, to SearchHelpers. ConstructSearchBuilder converts each non-null configured condition
 * for the given vault with ToApiObject and appends it to the builder. The SearchConditions
 * collection is the only state. A null collection is treated as empty, so no conditions are added
 * here.
 */
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Runtime.Serialization;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.Config.Common
{
    [DataContract]
    public class Filter
    {
        /// <summary>
        /// Starts as an empty collection so a new filter can build a search without a null check.
        /// The setter can still store null, which ConstructSearchBuilder tolerates.
        /// </summary>
        private SearchConditionsJA _searchConditions = new SearchConditionsJA();
        /// <summary>
        /// Search conditions definitions.
        /// </summary>
        [DataMember]
        [JsonConfEditor(Label = "Search conditions", ChildName = "Conditions")]
        public SearchConditionsJA SearchConditions
        {
            get { return _searchConditions; }
            set { _searchConditions = value; }
        }

        /// <summary>
        /// Returns every match that SearchHelpers.ExecuteSearch yields within the timeout. The
        /// search builder is rebuilt on each call, so changes to SearchConditions take effect on
        /// the next call.
        /// </summary>
        public System.Collections.Generic.List<ObjVerEx> Find(Vault vault, int searchTimeoutInSeconds)
        {
            return SearchHelpers.ExecuteSearch(
                ConstructSearchBuilder(vault),
                LookIn.LatestObjVersion,
                searchTimeoutInSeconds);
        }

        /// <summary>
        /// Uses the same search builder as Find but delegates to ExecuteSearchOne, so how many
        /// results count and what comes back when none match are decided by that helper.
        /// </summary>
        public ObjVerEx FindOne(Vault vault, int searchTimeoutInSeconds)
        {
            return SearchHelpers.ExecuteSearchOne(
                ConstructSearchBuilder(vault),
                LookIn.LatestObjVersion,
                searchTimeoutInSeconds);
        }

        /// <summary>
        /// Constructs a search builder with specified <seealso cref="SearchConditions"/>.
        /// </summary>
        /// <param name="vault"></param>
        private MFSearchBuilder ConstructSearchBuilder(Vault vault)
        {
            // Construct search builder.
            var builder = new MFSearchBuilder(vault);

            // Add extra conditions.
            foreach (var condition in SearchConditions
                ?? new SearchConditionsJA())
            {
                // Configuration lists can hold empty entries. They are skipped rather than passed
                // to ToApiObject.
                if (condition == null) continue;
                // If conditions collection is defined.
                var conditions = builder.Conditions;
                // This check runs for each condition. Without a Conditions collection on the
                // builder, every condition is dropped and the search runs as the builder was
                // constructed.
                if (conditions == null) continue;

                // An index of -1 appends the condition after any already present, so conditions
                // keep their configured order.
                conditions
                    .Add(
                        -1,
                        condition.ToApiObject(vault)
                        );
            }

            return builder;
        }
    }
}
