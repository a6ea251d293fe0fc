namespace Fenleno.ExtensionKit.Common.Config.Common.Search
{
    /// <summary>
    /// Decides whether a search condition passes when any result matches or when none does.
    /// </summary>
    public enum SearchResultType
    {
        /// <summary>
        /// If any of returned results is true.
        /// </summary>
        Any = 0,

        /// <summary>
        /// If none of returned result is true.
        /// </summary>
        None = 1
    }
}
