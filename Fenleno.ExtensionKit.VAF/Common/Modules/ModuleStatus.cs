/*
 * Module state: unavailable, enabled or disabled.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
    public enum ModuleStatus
    {
        Unavailable,
        Enabled,
        Disabled
    }
}
