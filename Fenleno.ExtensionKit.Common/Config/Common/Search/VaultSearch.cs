/*
 * Lets a configured vault search state whether a match is expected and how candidate results are
 * ordered. VaultSearch runs the inherited FindFirst with a VaultSearchSort and turns the result
 * into a pass or fail, depending on SearchResultType. VaultSearchSort orders a result list by the
 * typed value of one configured property.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.Search
{
    [DataContract]
    public class VaultSearch : Search
    {
        /// <summary>
        /// Get or set search result type.
        /// </summary>
        [DataMember(Order = 5, Name = "SearchResultType")]
        [JsonConfEditor(IsRequired = false, Label = "Search result type", HelpText = "Expected search result type.", DefaultValue = SearchResultType.Any)]
        public virtual SearchResultType SearchResultType { get; set; } = SearchResultType.Any;
        
        /// <summary>
        /// Is result found as per the vault search fallback
        /// </summary>
        /// <param name="source">Source objver</param>
        /// <param name="sort">Search sort order</param>
        /// <param name="searchTimeoutInSeconds">Timeout</param>
        /// <param name="searchResult">Search result</param>
        /// <returns>True if search result found as per the vault search fallback</returns>
        public bool IsVaultSearchResultMatched(ObjVerEx source, VaultSearchSort sort, int searchTimeoutInSeconds, out ObjVerEx searchResult)
        {
            // The out parameter is assigned before the switch, so the caller gets the found
            // object, or null, whichever way the check turns out.
            searchResult = FindFirst(source, sort, searchTimeoutInSeconds, true);

            switch (this.SearchResultType) {
                case SearchResultType.Any:
                    return searchResult != null;                    
                // None passes only when nothing is found, which lets a configuration require that
                // no matching object exists.
                case SearchResultType.None:
                    return searchResult == null;                    
                default:
                    break;
            }

            // Any SearchResultType other than Any or None passes whether or not a result was
            // found.
            return true;
        }
    }

    [DataContract]
    public class VaultSearchSort
    {
        /// <summary>
        /// Sort by property
        /// </summary>
        [DataMember(Order = 3, Name = "SortBy", IsRequired = false)]
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(IsRequired = false, Label = "Sort by", DefaultValue = null)]
        public MFIdentifier SortByProperty { get; set; } = null;

        /// <summary>
        /// Sort direction.
        /// </summary>
        [DataMember(Order = 4, Name = "SortDirection")]
        [JsonConfEditor(Label = "Sort direction", DefaultValue = SortType.Ascending)]
        public SortType Sort { get; set; } = SortType.Ascending;

        /// <summary>
        /// Sort search results
        /// </summary>
        /// <param name="results">Search results.</param>
        /// <param name="vault">Current vault.</param>
        /// <returns>Sorted list of objvers.</returns>
        public IEnumerable<ObjVerEx> SortSearchResults(IEnumerable<ObjVerEx> results, Vault vault)
        {
            if(results == null)
            {
                return null;
            }

            var resultList = results.ToList();

            // Lists with zero or one item come back as they are, before the property lookup, so
            // they never raise the sort error below.
            if(resultList == null || resultList.Count <= 1)
            {
                return resultList;
            }

            // An unset SortByProperty becomes ID -1, and when no definition comes back an
            // exception is thrown rather than returning an unsorted list.
            var property = vault?.PropertyDefOperations?.GetPropertyDef(SortByProperty?.ID ?? -1);
            if (property == null)
            {
                throw new Exception("Invalid property for sort.");
            }

            switch (this.Sort)
            {
                case SortType.Ascending:
                    // The sort key is the property value read with the definition's data type, and
                    // a null entry gets a null key. OrderBy is stable, so results with equal
                    // values keep their input order.
                    resultList = resultList.OrderBy(r => r?.GetProperty(property.ID).GetPropertyValue(property.DataType)).ToList();
                    break;
                case SortType.Descending:
                    resultList = resultList.OrderByDescending(r => r?.GetProperty(property.ID).GetPropertyValue(property.DataType)).ToList();
                    break;
                // Any other SortType leaves the list in its input order.
                default:
                    break;
            }

            return resultList;

        }
    }
}
