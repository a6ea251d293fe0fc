/*
 * Describes the changes to make to one existing object, named by its object ID string: properties
 * to set or remove, files to replace or add, an ACL update and the SFD flag.
 */
using System.Collections.Generic;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.VaultModifications
{
    public class ObjectForUpdate

    {
        public string ObjIdString {get; set;}
        public IEnumerable<PropertyValue> UpdatedProperties {get; set;}
        public IEnumerable<PropertyValue> RemovedProperties {get; set;}
        public IEnumerable<ObjectFileForUpdate> FilesForUpdate {get; set;}
        public IEnumerable<ObjectFileToAdd> FilesToAdd {get; set;}
        public AclForUpdate UpdatedAcl {get; set;}
        public bool SFD {get; set;}

        public ObjectForUpdate(string objIdString, IEnumerable<PropertyValue> updatedProperties = null, IEnumerable<PropertyValue> removedProperties= null, IEnumerable<ObjectFileForUpdate> filesForUpdate= null, IEnumerable<ObjectFileToAdd> filesToAdd = null, AclForUpdate aclForUpdate = null, bool? sfd = null )
        {
            ObjIdString = objIdString;
            // Every null argument is replaced by an empty list, so consumers can enumerate the
            // collections without null checks.
            UpdatedProperties = updatedProperties ?? new List<PropertyValue>();
            RemovedProperties = removedProperties ?? new List<PropertyValue>();
            FilesForUpdate = filesForUpdate ?? new List<ObjectFileForUpdate>();
            FilesToAdd = filesToAdd ?? new List<ObjectFileToAdd>();
            // A missing ACL update becomes an AclForUpdate whose Acl is null and AllVersions is
            // false, rather than a null property.
            UpdatedAcl = aclForUpdate ?? new AclForUpdate();
            // SFD is false unless a value is passed.
            SFD = sfd ?? false;
        }
    }
}
