/*
 * Picks the objects an action runs against. GetTargetObjects switches on the mode and returns one
 * of three things: the trigger object alone, the supplied search object alone, or the Specify
 * result. For Specify, SpecifiedSearchResults runs the static filters against the trigger object
 * and drops null entries. It also drops the trigger object itself when asked, keeps only items
 * passing every dynamic condition, and hands the survivors to the optional sort.
 */
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using System;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
	public static class ExecuteOnExtensions
	{
		public static IEnumerable<ObjVerEx> GetTargetObjects(this ExecuteOnExt executeOn, ObjVerEx triggerObj, 
			ObjVerEx vaultSearch, bool excludeSourceFromSearchResults, 
			IEnumerable<Filter> staticVaultSearch, 
			IEnumerable<DynamicSearchConditions> dynamicVaultSearch,
			VaultSearchSort searchResultsSort)
		{
			switch (executeOn)
			{
				case ExecuteOnExt.TriggerObject:
					return new List<ObjVerEx>{triggerObj};
				// No search runs in this branch; the single object given by the caller is returned
				// in a one-element list.
				case ExecuteOnExt.VaultSearch:
					return new List<ObjVerEx>{vaultSearch};
				case ExecuteOnExt.Specify:
				{
					var results = new List<ObjVerEx>();
					// A null dynamic condition set becomes an empty list, so the helper always
					// receives a list.
					var dynamicConditions = dynamicVaultSearch?.ToList() ?? new List<DynamicSearchConditions>();
					return SpecifiedSearchResults(triggerObj, excludeSourceFromSearchResults, staticVaultSearch, searchResultsSort, results, dynamicConditions);
				}
				default:
					throw new ArgumentOutOfRangeException(nameof(executeOn), executeOn, "Unrecognized ExecuteOn type.");
			}
		}

		private static IEnumerable<ObjVerEx> SpecifiedSearchResults(ObjVerEx triggerObj, 
			bool excludeSourceFromSearchResults, 
			IEnumerable<Filter> staticVaultSearch, 
			VaultSearchSort searchResultsSort, 
			List<ObjVerEx> results,
			List<DynamicSearchConditions> dynamicConditions)
		{
			// Set up our search results.

			var staticSearchResults = staticVaultSearch?.ExecuteSearch(triggerObj) ?? new HashSet<ObjVerEx>();

			foreach (var objVerEx in staticSearchResults)
			{
				if (objVerEx is null)
					continue;

				// If we're excluding the trigger object take the opportunity to remove it directly now.
				if (excludeSourceFromSearchResults && objVerEx.Type == triggerObj?.Type && objVerEx.ID == triggerObj.ID)
					continue;

				// Do we have additional criteria?  If so, check them.
				if (!(dynamicConditions is null) &&
					(!PropertyConditionsExtensions.MatchesAllConditions(objVerEx, dynamicConditions, triggerObj)))
					continue;

				results.Add(objVerEx);
			}

			// Without a sort, results keep the order the static search returned them in.
			return searchResultsSort?.SortSearchResults(results, triggerObj?.Vault) ?? results;
		}
	}
}
