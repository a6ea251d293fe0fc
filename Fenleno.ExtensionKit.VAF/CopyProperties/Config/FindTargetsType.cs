/*
 * Whether copy targets are found through a property or through a search.
 */
namespace Fenleno.ExtensionKit.VAF.CopyProperties.Config
{
    public enum FindTargetsType
    {
        ViaProperty,
        ViaSearch
    }
}
