/*
 * Relationship direction; Children.MFRelationshipMode maps each member to the M-Files API mode.
 */
namespace Fenleno.ExtensionKit.VAF.CalculatedProperties.Config
{
    public enum RelationshipMode
    {
        All,
        FromParentToChildren,
        FromChildrenToParent
    }
}
