/*
 * Runs a configurable vault search built from status and property conditions and returns the
 * latest visible versions of the matching objects. Each Find overload uses DynamicSearchHelpers to
 * split PropertyConditions into allValuesConditions, which go into the MFSearchBuilder query, and
 * anyValueConditions, which are applied afterwards to the returned objects. The results are then
 * optionally sorted. The ObjVerEx overload resolves dynamic condition values from a source,
 * vault-search or parent object and can drop the source from its results. The CreateSearchQuery
 * helpers return null when no vault is available, and Find carries that null through
 * null-conditional calls.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Helpers;
using System.Runtime.Serialization;
using System;

namespace Fenleno.ExtensionKit.Common.Config.Common.Search
{
    [DataContract]
    public class SearchExt
	{
		#region PUBLIC PROPERTY

		/// <summary>
		/// Backing field for SearchSort. Find sorts only by its sort argument, so a caller wanting
		/// this configured order must pass it in.
		/// </summary>
		private VaultSearchSort searchSort;

		/// <summary>
		/// Condition for object to pass (status)
		/// </summary>
		[JsonConfEditor(IsRequired = false, DefaultValue = null,
            ChildName = "Status field condition",
            Label = "Status field conditions",
            HelpText = "Search status field conditions.")]
        [DataMember(Name = "StatusFieldConditions", Order = 0)]
        public IEnumerable<StatusFieldCondition> StatusConditions
		{
			get;
            set;
        } = new List<StatusFieldCondition>();

		/// <summary>
		/// Condition for object to pass (static or dynamic values)
		/// </summary>
		[JsonConfEditor(IsRequired = false, DefaultValue = null, 
            ChildName = "Property condition",
            Label = "Property conditions",
            HelpText = "Search property conditions. Property values can be static or dynamic.")]
        [DataMember(Name = "Conditions", Order = 1)]
        public IEnumerable<ExtendedPropertyCondition> PropertyConditions
		{
			get;
            set;
        } = new List<ExtendedPropertyCondition>();

		/// <summary>
		/// Sort options for objects (sort by single or multiple sort options)
		/// </summary>
		[JsonConfEditor(IsRequired = false,
			Label = "Search results sort",
			HelpText = "Sort search results.")]
		[DataMember(Name = "SearchSort", Order = 3)]
		public VaultSearchSort SearchSort
		{
			get => searchSort;
			set => searchSort = value;
		}

		#endregion

		#region PUBLIC METHODS

		/// <summary>
		/// Normal search
		/// </summary>
		public virtual IEnumerable<ObjVerEx> Find(Vault vault, VaultSearchSort sort = null, int searchTimeoutInSeconds = 60)
        {
			// A missing vault yields an empty list instead of an exception.
			if (vault == null) return new List<ObjVerEx>();

			try
			{
                // The split decides where each condition is checked: allValuesConditions become
                // part of the search query, while anyValueConditions are matched against the
                // returned objects afterwards.
                DynamicSearchHelpers.SeparatePropertyConditions(PropertyConditions, out List<ExtendedPropertyCondition> allValuesConditions, out List<ExtendedPropertyCondition> anyValueConditions);

                MFSearchBuilder opSequences = CreateSearchQuery(vault, StatusConditions, allValuesConditions);

                // If CreateSearchQuery returned null, searchResults is null here and stays null
                // through the remaining steps unless the helper below replaces it.
                IEnumerable<ObjVerEx> searchResults = opSequences?.FindEx(MFSearchFlags.MFSearchFlagReturnLatestVisibleVersion, false, 0, searchTimeoutInSeconds);

                // The three object arguments are null because this overload has no source,
                // vault-search or parent object to take dynamic values from.
                searchResults = DynamicSearchHelpers.MatchesPropertyConditions(searchResults, anyValueConditions, null, null, null);

                // Sorting happens only when the caller supplies a sort; otherwise the order is
                // whatever the filtered search returned.
                if (sort != null)
                {
                    searchResults = sort.SortSearchResults(searchResults, vault);
                }

                return searchResults;
            }
            catch (Exception)
            {
                // A bare rethrow passes the exception on with its original stack trace.
                throw;
            }
		}

		/// <summary>
		/// Normal search with static and dynamic values
		/// </summary>
		public virtual IEnumerable<ObjVerEx> Find(ObjVerEx source,
            ObjVerEx vaultSearch,
            ObjVerEx parent,
            VaultSearchSort sort = null,
            int searchTimeoutInSeconds = 60,
			bool excludeSource = true)
        {
			// Everything below needs the source's vault, so a missing source or vault gives an
			// empty list.
			if (source?.Vault == null) return new List<ObjVerEx>();

			try
			{
				DynamicSearchHelpers.SeparatePropertyConditions(PropertyConditions, out List<ExtendedPropertyCondition> allValuesConditions, out List<ExtendedPropertyCondition> anyValueConditions);

				var opSequences = CreateSearchQuery(source, vaultSearch, parent, this.StatusConditions, allValuesConditions);

				IEnumerable<ObjVerEx> searchResults = opSequences?.FindEx(MFSearchFlags.MFSearchFlagReturnLatestVisibleVersion, false, 0, searchTimeoutInSeconds);

				// Post-filtering receives the same three objects used to build the query, so
				// dynamic values resolve the same way in both steps.
				searchResults = DynamicSearchHelpers.MatchesPropertyConditions(searchResults, anyValueConditions, source, vaultSearch, parent);

				if (excludeSource)
				{
					// Where is deferred, so the comparison runs during enumeration. A null result
					// gives a null ID string and is kept unless the source's ID string is also
					// null.
					searchResults = searchResults?.Where(o => o?.TryGetObjIDString() != source.TryGetObjIDString());
				}

				if (sort != null)
				{
					searchResults = sort.SortSearchResults(searchResults, source.Vault);
				}

				return searchResults;
			}
			catch (Exception)
			{
				throw;
			}
		}

        /// <summary>
        /// Returns null for a null vault. Null condition collections count as empty and null
        /// entries are skipped, so an empty configuration gives a builder with no added conditions.
        /// </summary>
        private static MFSearchBuilder CreateSearchQuery(Vault vault, IEnumerable<StatusFieldCondition> statusConditions, IEnumerable<ExtendedPropertyCondition> propertyConditions)
        {
            if (vault == null)
            {
                return null;
            }

				var opSequences = new MFSearchBuilder(vault);

				foreach (var statusCondition in statusConditions ?? new StatusFieldCondition[0])
				{
					if (statusCondition == null) continue;
					statusCondition.AddToSearchConditions(opSequences.Conditions, vault);
				}

				foreach (var propertyCondition in propertyConditions ?? new ExtendedPropertyCondition[0])
				{
					if (propertyCondition == null) continue;
					propertyCondition.AddToSearchConditions(opSequences.Conditions, vault);
				}

				return opSequences;
        }

        /// <summary>
        /// Status conditions always read dynamic values from source. Each property condition reads
        /// from the object selected by its DynamicValuesFrom.
        /// </summary>
        private static MFSearchBuilder CreateSearchQuery(ObjVerEx source,
            ObjVerEx vaultSearch, 
            ObjVerEx parent,
            IEnumerable<StatusFieldCondition> statusConditions,
            IEnumerable<ExtendedPropertyCondition> propertyConditions)
        {
            if (source?.Vault == null)
            {
                return null;
            }

                var opSequences = new MFSearchBuilder(source.Vault);

                foreach (var statusCondition in statusConditions ?? new StatusFieldCondition[0])
                {
                    if (statusCondition == null) continue;
                    // The condition receives the source object itself, not only its vault, so it
                    // can take values from it.
                    statusCondition.AddToSearchConditions(opSequences.Conditions, source);
                }

                foreach (var propertyCondition in propertyConditions ?? new ExtendedPropertyCondition[0])
                {
                    if (propertyCondition == null) continue;

                    // The switch has no default, so a DynamicValuesFrom value other than these
                    // three adds no condition, and that condition is silently left out of the
                    // query.
                    switch (propertyCondition.DynamicValuesFrom)
                    {
                        case ValueFromExtended.Source:
                            propertyCondition?.AddToSearchConditions(opSequences.Conditions, source);
                            break;
                        case ValueFromExtended.VaultSearch:
                            // vaultSearch and parent are passed as given, even when null, so the
                            // condition itself decides how to handle a missing object.
                            propertyCondition?.AddToSearchConditions(opSequences.Conditions, vaultSearch);
                            break;
                        case ValueFromExtended.ParagraphObject:
                            propertyCondition?.AddToSearchConditions(opSequences.Conditions, parent);
                            break;
                    }
                }
                return opSequences;
        }
		#endregion
	}
}
