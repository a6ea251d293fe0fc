/*
 * When a target gets updated: always, only if the target is empty, or only if the source is not
 * empty.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    public enum UpdateOptions
    {
        Always,
        OnlyWhenTargetEmpty,
        OnlyWhenSourceNotEmpty
    }
}
