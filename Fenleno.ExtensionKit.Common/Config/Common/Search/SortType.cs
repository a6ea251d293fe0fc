namespace Fenleno.ExtensionKit.Common.Config.Common.Search
{
    /// <summary>
    /// Sotring type
    /// </summary>
    public enum SortType
    {
        /// <summary>
        /// Sort ascending.
        /// </summary>
        Ascending = 0,

        /// <summary>
        /// Sort descending.
        /// </summary>
        Descending = 1
    }
}
