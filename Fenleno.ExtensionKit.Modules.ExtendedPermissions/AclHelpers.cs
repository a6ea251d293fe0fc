/*
 * Extension helpers edit an M-Files AccessControlList held in memory. Entries in the custom
 * component are keyed by user or group ID and are added or removed. OverwriteAcl returns the
 * object's ACL with every custom entry removed, so callers can rebuild it with AddOrReplace.
 * SetActiveAutomaticProperties switches automatic components on or off.
 */
using MFilesAPI;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions.Config.Permissions;

namespace Fenleno.ExtensionKit.Modules.ExtendedPermissions
{
    public static class AclHelpers
    {
        public static void AddOrReplace(this AccessControlList acl, MFPermission readPermission,
            MFPermission editPermission, MFPermission deletePermission, MFPermission changePermissionsPermission,
            int userOrGroupId, bool isGroup)
        {
            // The four permission levels become the data of a single access control entry.
            var permissionsData = new AccessControlEntryDataClass()
            {
                ReadPermission = readPermission,
                EditPermission = editPermission,
                DeletePermission = deletePermission,
                ChangePermissionsPermission = changePermissionsPermission
            };

            var aceKey = new AccessControlEntryKeyClass();
            // The isGroup flag decides whether the ID names a user group or a single user.
            aceKey.SetUserOrGroupID(userOrGroupId, isGroup);
            acl.CustomComponent.AccessControlEntries.Add(aceKey, permissionsData);
        }

        public static void AddOrReplace(this AccessControlList acl, PermissionSet permissionSet, int userOrGroupId, bool isGroup)
        {
            // Forwards the four levels of the permission set unchanged to the overload above.
            acl.AddOrReplace(permissionSet.ReadPermission, permissionSet.EditPermission, permissionSet.DeletePermission,
                permissionSet.ChangePermissionsPermission, userOrGroupId, isGroup);
        }

        public static AccessControlList OverwriteAcl(MFiles.VAF.Common.ObjVerEx objVerEx)
        {
            // The object's ACL without its custom entries; automatic components are kept.
            var acl = ((IObjectVersionPermissions)objVerEx.Permissions).AccessControlList.Clone();
            // The returned list starts with no custom entries, so only entries added afterwards
            // grant custom access.
            acl.CustomComponent.AccessControlEntries.Clear();
            return acl;
        }

        public static void Delete(this AccessControlList acl, int userOrGroupId, bool isGroup)
        {
            var aceKey = new AccessControlEntryKeyClass();
            // The key is built the same way as in AddOrReplace, so it matches the entry that
            // AddOrReplace stored.
            aceKey.SetUserOrGroupID(userOrGroupId, isGroup);
            acl.CustomComponent.AccessControlEntries.Remove(aceKey);
        }

        public static void SetActiveAutomaticProperties(this AccessControlList acl, bool isActive)
        {
            if (acl == null)
                return;

            if (acl.AutomaticComponents == null)
                return;

            var keys = acl.AutomaticComponents.GetKeys() as AccessControlListComponentKeys;

            // If the keys come back as some other type, this empty collection makes the loop run
            // zero times.
            if (keys == null)
            {
                keys = new AccessControlListComponentKeysClass();
            }

            foreach (AccessControlListComponentKey key in keys)
            {
                if (acl.AutomaticComponents == null)
                    continue;

                var acc = acl.AutomaticComponents.At(key) as IAccessControlListComponent;
                if (acc == null) continue;
                // Components that cannot be deactivated keep their current state, whether isActive
                // is true or false.
                if (acc.CanDeactivate == false) continue;

                ((IAccessControlListComponent)acl.AutomaticComponents.At(key)).IsActive = isActive;
            }
        }
    }
}
