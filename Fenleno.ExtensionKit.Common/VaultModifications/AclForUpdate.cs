/*
 * Carries an access control list to apply to an object, together with a flag saying whether all
 * versions are affected.
 */
using MFilesAPI;


namespace Fenleno.ExtensionKit.Common.VaultModifications

{
    public class AclForUpdate
    {
        public AccessControlList Acl {get; set;}
        
        public bool AllVersions {get; set;}

        /// <summary>
        /// Leaves Acl null and AllVersions false; ObjectForUpdate uses this as its default.
        /// </summary>
        public AclForUpdate() {}

        public AclForUpdate(AccessControlList acl, bool allVersions)
        {
            Acl = acl;
            AllVersions = allVersions;

        }

    }
}
