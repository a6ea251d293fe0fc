/*
 * Whether values written to a multi-select lookup replace or extend existing ones.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    public enum MultiSelectLookupBehaviour
    {
        Overwrite,
        Append
    }
}
