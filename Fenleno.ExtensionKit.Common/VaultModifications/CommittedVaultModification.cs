/*
 * Records the objects that were updated, created and deleted once changes were committed, each as
 * a CommittedObject with its ID, object type and optional configuration.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.Common.VaultModifications

{
    public class CommittedVaultModification
    {

        public List<CommittedObject> UpdatedObjects {get; set;}
        public List<CommittedObject> CreatedObjects {get; set;}
        public List<CommittedObject> DeletedObjects {get; set;}

        public CommittedVaultModification(IEnumerable<CommittedObject> updatedObjects = null, IEnumerable<CommittedObject> createdObjects = null, IEnumerable<CommittedObject> deletedObjects = null)
        {
            // Each null sequence becomes an empty list, so callers can enumerate all three lists
            // right after construction without null checks.
            UpdatedObjects = updatedObjects?.ToList() ?? new List<CommittedObject>();
            CreatedObjects = createdObjects?.ToList() ?? new List<CommittedObject>();
            DeletedObjects = deletedObjects?.ToList() ?? new List<CommittedObject>();
        }

    }

    public class CommittedObject
    {
        public int ID {get; set;}
        public int Type {get; set;}
        /// <summary>
        /// Holds the creation configuration or other data passed in, or null when none was given.
        /// </summary>
        public object Configuration {get; set;}

        public CommittedObject(int id, int type, object configuration = null)
        {
            ID = id;
            Type = type;
            Configuration = configuration;

        }

    }
}
