/*
 * Pairs an access control list for all versions with one for the latest version.
 */
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.ExtendedPermissions.Config.Permissions
{
    public class CurrentPermissionModification
    {
        public AccessControlList AllVersions { get; set; }
        public AccessControlList LatestVersion { get; set; }
    }
}
