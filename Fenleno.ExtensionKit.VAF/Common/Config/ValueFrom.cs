/*
 * Whether a value comes from the source object or from a vault search.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    public enum ValueFrom
    {
        Source,
        VaultSearch
    }
}
