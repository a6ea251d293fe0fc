// Own type of Fenleno.ExtensionKit.Modules.ExtendedPermissions, used by ExtendedPermissionsModule:
// the NLog scope-property names that the other modules write as literals ("Rules", "BusinessCritical").
namespace Fenleno.ExtensionKit.Modules.ExtendedPermissions
{
    internal static class NLogConstants
    {
        public const string Rules = "Rules";
        public const string BusinessCritical = "BusinessCritical";
    }
}
