/*
 * Search choices: whether a search must find any results or none, and the sort direction.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Common.Search
{
    public enum SearchResultType
    {
        Any = 0,
        None = 1
    }

    public enum SortType
    {
        Ascending = 0,
        Descending = 1
    }
}
