// ReSharper disable once CheckNamespace
namespace Fenleno.ExtensionKit.VAF.Config.CalculatedProperties
{
    /// <summary>
    /// Limits the direction in which a ParentChildren rule is allowed to run.
    /// </summary>
    public enum RelationshipMode
    {
        /// <summary>
        /// The rule will be applied in all cases.
        /// </summary>
        All,
        /// <summary>
        /// The rule will be executed if the source object is a parent object, calculating its children.
        /// </summary>
        FromParentToChildren,
        /// <summary>
        /// The rule will be executed if the source object is a child object, calculating its parent.
        /// </summary>
        FromChildrenToParent
    }
}
