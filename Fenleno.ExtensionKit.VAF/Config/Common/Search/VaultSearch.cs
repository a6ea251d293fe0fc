/*
 * Pairs a configured Search with an expected outcome. IsVaultSearchResultMatched runs the search
 * once and compares whether a result was found against SearchResultType.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Search
{
    [DataContract]
    public class VaultSearch : Search
    {
        private SearchResultType _searchResultType;

        [DataMember(Order = 5, Name = "SearchResultType")]
        [JsonConfEditor(IsRequired = false, Label = "Search result type",
        HelpText = "Expected search result type.",
        DefaultValue = SearchResultType.Any)]
        public virtual SearchResultType SearchResultType
        {
            get { return _searchResultType; }
            set { _searchResultType = value; }
        }

        /// <summary>
        /// Only the first hit from the base FindFirst is considered, using the given sort and
        /// timeout. For example, with SearchResultType None and a search that finds an object, this
        /// returns false while searchResult still holds that object.
        /// </summary>
        public bool IsVaultSearchResultMatched(ObjVerEx source, VaultSearchSort sort, int searchTimeoutInSeconds, out ObjVerEx searchResult)
        {
            // searchResult is always assigned, even when the outcome does not affect the result.
            searchResult = FindFirst(source, sort, searchTimeoutInSeconds, true);

            switch (SearchResultType)
            {
                case SearchResultType.Any: // Target found
                    return searchResult != null;
                case SearchResultType.None: // Target not found
                    return searchResult == null;
                // Every other value always matches.
                default:
                    return true;
            }
        }
    }
}
