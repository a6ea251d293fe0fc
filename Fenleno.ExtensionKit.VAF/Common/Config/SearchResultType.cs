/*
 * Expected search outcome: any result found, or none found.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    public enum SearchResultType
    {
        Any,
        None
    }
}
