/*
 * Two copy modes; an unset value defaults to FromSourceToTarget, value zero.
 */
namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Config
{
    public enum CopyMode
    {
        FromSourceToTarget,
        OnSourceObject
    }
}
