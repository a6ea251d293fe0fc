using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
	/// <summary>
	/// M-Files search sort configuration.
	/// </summary>
	[DataContract]
	public class VaultSearchSort
	{
		private MFIdentifier _sortByProperty;

		/// <summary>
		/// Sort search results by property.
		/// </summary>
		[DataMember(Order = 3, Name = "SortBy", IsRequired = false)]
		[MFPropertyDef(AllowEmpty = true)]
		[JsonConfEditor(IsRequired = false, Label = "Sort by", DefaultValue = null)]
		public MFIdentifier SortByProperty
		{
			get { return _sortByProperty; }
			set { _sortByProperty = value; }
		}

		private SortType _sort;

		/// <summary>
		/// Sort direction.
		/// </summary>
		[DataMember(Order = 4, IsRequired = false, Name = "SortDirection")]
		[JsonConfEditor(Label = "Sort direction", DefaultValue = SortType.Ascending)]
		public SortType Sort
		{
			get { return _sort; }
			set { _sort = value; }
		}

		/// <summary>
		/// Sort search results by property and/or sort direction.
		/// </summary>
		/// <param name="results">Search results.</param>
		/// <param name="vault">Extensions vault, not the search results vault! Cross vault searches are not supported by the builder.</param>
		/// <returns>Sorted search results.</returns>
		public IEnumerable<ObjVerEx> SortSearchResults(IEnumerable<ObjVerEx> results, Vault vault)
		{
			// A sort with no property set leaves the results unsorted.
			if (SortByProperty == null)
				return results;
			var searchPropertyDef = vault.PropertyDefOperations.GetPropertyDef(SortByProperty.ID);
			// Any other SortType value leaves results unsorted and returns them unchanged.
			switch (Sort)
			{
				case SortType.Ascending:
					// ToList runs the search and the sorting at once, so the keys are read only
					// one time per object.
					results =
						results.OrderBy(
							r => r.GetProperty(searchPropertyDef.ID).GetPropertyValue(searchPropertyDef.DataType)).ToList();
					break;

				case SortType.Descending:
					results =
						results.OrderByDescending(
							r => r.GetProperty(searchPropertyDef.ID).GetPropertyValue(searchPropertyDef.DataType)).ToList();
					break;
			}
			return results;
		}
	}

	/// <summary>
	/// Standard M-Files search definition.
	/// </summary>
	[DataContract]
	public class Search
	{
		private IEnumerable<PropertyCondition> _Conditions = new List<PropertyCondition>();

		/// <summary>
		/// List of conditions to filter search by properties.
		/// </summary>
		[DataMember(Order = 1, Name = "Conditions")]
		[JsonConfEditor(IsRequired = false,
			DefaultValue = null,
			ChildName = "Property condition",
			Label = "Conditions",
			HelpText = "Search property conditions. Property values can be static or dynamic.")]
		public IEnumerable<PropertyCondition> Conditions
		{
			get { return _Conditions; }
			set { _Conditions = value; }
		}

		/// <summary>
		/// Perform a search with sort definition.
		/// </summary>
		/// <param name="source">Source object that is search condition is evaluated against.</param>
		/// <param name="vault">Extension vault.</param>
		/// <param name="sort">Result sorting.</param>
		/// <returns>ObVerEx search results only.  Only for searches that return ObjVerEx search results.</returns>
		public virtual IEnumerable<ObjVerEx> Find(
			ObjVerEx source, Vault vault, VaultSearchSort sort = null)
		{
			try
			{
				ObjVerEx src = source;
				// The search returns at most 0 objects with a 60 second timeout under the
				// builder's conventions. Relevancy ranking is disabled, so without a sort the
				// order is whatever the server returns.
				var results = CreateSearchQuery(Conditions, src, vault)
				.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, 60)
				?.Where(o => (o?.UniqueObjectID()) != (src?.UniqueObjectID()));
				if (sort != null)
					results = sort.SortSearchResults(results, vault);
				return results;
			}
			catch (Exception)
			{
				// Any failure, including a bad condition or a search error, goes to the caller, so
				// it is not taken for a search without results.
				throw;
			}
		}

		/// <summary>
		/// Wrapper for use with more dynamic modes.  Only returns first element found.
		/// </summary>
		/// <returns>Single ObjVerEx result.</returns>
		public ObjVerEx FindFirst(ObjVerEx source, Vault vault, VaultSearchSort sort = null)
			=> Find(source, vault, sort)?.FirstOrDefault();

		/// <summary>
		/// Create search based on conditions. If errors, it throws an exception.
		/// </summary>
		/// <param name="conditions">Collection of conditions to apply to the search.</param>
		/// <param name="source">Source object for dynamic searches (i.e. dynamic split views), null for static.</param>
		/// <param name="vault">Inbound vault.</param>
		/// <returns></returns>
		private MFSearchBuilder CreateSearchQuery(IEnumerable<PropertyCondition> conditions, ObjVerEx source, Vault vault)
		{
			MFSearchBuilder search = new MFSearchBuilder(vault);
			// Conditions is dereferenced without a check, so a configuration that sets it to null
			// throws here. Find passes that on to its caller.
			foreach (var pCondition in conditions)
			{
				try
				{
					search.Conditions.AddPropertyCondition(pCondition.Property.ID, pCondition.ConditionType, pCondition.CreateTypedValue(source, vault));
				}
				catch (Exception ex)
				{
					// The wrapped message names the source object so that a failing configuration
					// can be traced, and the inner exception is kept.
					throw new Exception("Error creating search condition referencing object "
						+ (source?.UniqueObjectID()) + ".", ex);
				}
			}
			return search;
		}
	}

	/// <summary>
	/// Extends base search to restrict search results.
	/// </summary>
	[DataContract]
	public class VaultSearch : Search
	{
		private SearchResultType _searchResultType;

		/// <summary>
		/// Expected result type for this search. 
		/// </summary>
		[DataMember(Order = 5, Name = "SearchResultType")]
		[JsonConfEditor(IsRequired = false, Label = "Search result type", HelpText = "Expected search result type.", DefaultValue = SearchResultType.Any)]
		public virtual SearchResultType SearchResultType
		{
			get { return _searchResultType; }
			set { _searchResultType = value; }
		}

		/// <summary>
		/// Search object passes against configured search result.
		/// </summary>
		/// <param name="source">Inbound object.  This may or may not be needed by the token based property configuration.</param>
		/// <param name="vault">In scope vault.</param>
		/// <param name="sort">Search configuration.</param>
		/// <param name="searchResult">Search result.  Output object is a search had a result. </param>
		/// <returns>True if search registers a match.</returns>
		public bool IsVaultSearchResultMatched(ObjVerEx source, Vault vault, VaultSearchSort sort, out ObjVerEx searchResult)
		{
			// A failed search throws, so None counts as a match only when nothing was found.
			ObjVerEx result = FindFirst(source, vault, sort);
			searchResult = result;
			switch (SearchResultType)
			{
				case SearchResultType.Any:
					return result != null;

				case SearchResultType.None:
					return result == null;
			}
			// Any other result type counts as a match whatever was found. searchResult is still
			// set from the search.
			return true;
		}
	}
}
