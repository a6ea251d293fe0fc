/*
 * Whether properties are copied from a source to targets or kept on the source object.
 */
namespace Fenleno.ExtensionKit.VAF.CopyProperties.Config
{
    public enum CopyMode
    {
        FromSourceToTarget,
        OnSourceObject
    }
}
