using MFiles.VAF;
using System.Collections.Generic;
using MAcl = MFilesAPI.AccessControlList;

namespace Fenleno.ExtensionKit.Common
{
    public static class AclHelpers
    {
        /// <summary>
        /// Adds a new access control list entry, or replaces it if already present.
        /// </summary>
        /// <param name="acl">The access control list.</param>
        /// <param name="readPermission">New read permission.</param>
        /// <param name="editPermission">New edit permission.</param>
        /// <param name="deletePermission">New delete permission.</param>
        /// <param name="changePermissionsPermission">New change permissions permission.</param>
        /// <param name="userOrGroupId">User or group ID, see <paramref name="isGroup"/>.</param>
        /// <param name="isGroup">True if the <paramref name="userOrGroupId"/> is a group; False if it is a user.</param>
        public static void AddOrReplace(
            this MFilesAPI.AccessControlList acl,
            MFilesAPI.MFPermission readPermission,
            MFilesAPI.MFPermission editPermission,
            MFilesAPI.MFPermission deletePermission,
            MFilesAPI.MFPermission changePermissionsPermission,
            int userOrGroupId,
            bool isGroup)
        {

            // The key identifies the entry by user or group ID; adding under a key that already
            // exists replaces that entry, which is what makes this an add-or-replace.
            var ace = new MFilesAPI.AccessControlEntryKeyClass();
            ace.SetUserOrGroupID(userOrGroupId, isGroup);
            {
                var data = new MFilesAPI.AccessControlEntryDataClass();
                data.ReadPermission = readPermission;
                data.EditPermission = editPermission;
                data.DeletePermission = deletePermission;
                data.ChangePermissionsPermission = changePermissionsPermission;
                // Only the custom component is changed; automatic components keep their own
                // entries and are not touched here.
                acl.CustomComponent.AccessControlEntries.Add(ace, data);
            }
        }

        /// <summary>
        /// Remove an access control entry if present.
        /// </summary>
        /// <param name="acl">The access control list.</param>
        /// <param name="userOrGroupId">User or group ID, see <paramref name="isGroup"/>.</param>
        /// <param name="isGroup">True if the <paramref name="userOrGroupId"/> is a group; False if it is a user.</param>
        public static void Delete(
            this MFilesAPI.AccessControlList acl,
            int userOrGroupId,
            bool isGroup)
        {

            // A fresh key built from the same ID and group flag matches an existing entry, so
            // removal works without looking the entry up first.
            var ace = new MFilesAPI.AccessControlEntryKeyClass();
            ace.SetUserOrGroupID(userOrGroupId, isGroup);
            acl.CustomComponent.AccessControlEntries.Remove(ace);
        }

        /// <summary>
        /// Deactivates every automatic permission component that can be deactivated.
        /// </summary>
        /// <param name="acl">Access control list to configure</param>
        /// <param name="disableAutomaticPermissions">True if all automatic permissions should be disabled.</param>
        public static void DeactivateAutomaticProperties(this MFilesAPI.AccessControlList acl,
            bool disableAutomaticPermissions)
        {
            // Lets callers pass a configuration flag straight through; false leaves every
            // automatic component as it is.
            if (!disableAutomaticPermissions)
            {
                return;
            }

            foreach (MFilesAPI.AccessControlListComponentKey key in acl.AutomaticComponents.GetKeys())
            {
                // Components that cannot be deactivated are skipped, so setting IsActive on them
                // is never attempted.
                if (acl.AutomaticComponents.At(key).CanDeactivate)
                {
                    acl.AutomaticComponents.At(key).IsActive = false;
                }
            }
        }

        /// <summary>
        /// Returns a clone of the object's list with an empty custom component, so entries added
        /// afterwards replace rather than merge with the existing custom entries. The object itself
        /// is not changed until the clone is applied.
        /// </summary>
        public static MAcl OverwriteAcl(MFiles.VAF.Common.ObjVerEx objVerEx)
        {
            // We want to create a copy of the original list, including inactive / untouched parts.
            var targetList = objVerEx.Permissions.AccessControlList.Clone();
            // Resetting the custom component after cloning keeps automatic components, active or
            // not, while dropping all custom entries.
            targetList.CustomComponent = new MFilesAPI.AccessControlListComponentClass();
            return targetList;
        }
    }
}
