/*
 * Sort direction, ascending or descending.
 */
namespace Fenleno.ExtensionKit.VAF.Common
{
    public enum SortType
    {
        Ascending,
        Descending
    }
}
