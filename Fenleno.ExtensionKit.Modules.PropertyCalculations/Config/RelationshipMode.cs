namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Config
{
    /// <summary>
    /// Represents the mode of relationship between parent and children objects.
    /// </summary>
    public enum RelationshipMode
    {
        /// <summary>
        /// Zero is the default, so unset configuration means relationships in both directions.
        /// </summary>
        All = 0,
        FromParentToChildren = 1,
        FromChildrenToParent = 2
    }
}
