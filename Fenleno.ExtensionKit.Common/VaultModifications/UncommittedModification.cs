/*
 * Groups one set of pending creations, updates and deletions that have not yet been committed, and
 * reports whether the set contains any change at all.
 */
using System.Collections.Generic;
using MFilesAPI;
using System.Linq;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.VaultModifications

{
    public class UncommittedModification

    {
        public List<ObjectForUpdate> ObjectsForUpdate {get; set;}
        public List<ObjectForCreation> ObjectsForCreation {get; set;}
        public List<ObjectForDeletion> ObjectsForDeletion {get; set;}

        /// <summary>
        /// Each sequence is copied into a new list, and a null sequence gives an empty list.
        /// </summary>
        public UncommittedModification(IEnumerable<ObjectForUpdate> updatedObjects = null, IEnumerable<ObjectForCreation> createdObjects = null, IEnumerable<ObjectForDeletion> deletedObjects = null)
        {
            ObjectsForUpdate = updatedObjects?.ToList() ?? new List<ObjectForUpdate>();
            ObjectsForCreation = createdObjects?.ToList() ?? new List<ObjectForCreation>();
            ObjectsForDeletion = deletedObjects?.ToList() ?? new List<ObjectForDeletion>();
        }


        /// <summary>
        /// Returns true as soon as any one of the three lists has an entry; a set whose three lists
        /// are all empty returns false.
        /// </summary>
        public bool ContainsChanges()
        {
            return ObjectsForCreation.Any() || ObjectsForUpdate.Any() || ObjectsForDeletion.Any();
        }

    }
}
