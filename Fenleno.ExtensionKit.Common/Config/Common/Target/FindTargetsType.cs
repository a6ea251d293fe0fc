namespace Fenleno.ExtensionKit.Common.Config.Common.Target
{
    /// <summary>
    /// Represents the search type.
    /// </summary>
    public enum FindTargetsType
    {
        /// <summary>
        /// Via property type search.
        /// </summary>
        ViaProperty,
        /// <summary>
        /// Via vault search type search.
        /// </summary>
        ViaSearch
    }
}
