/*
 * Turns the property lists read per table row or column into new-object requests, then queues them
 * as pending modifications. GetObjectsForCreation skips every list already paired with an existing
 * object in updates and puts the action's class first in each remaining one. HandleObjectCreations
 * then takes that result and wraps each request in its own modification.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Helpers
{
    public static class ObjectCreateHelpers
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        public static List<ObjectForCreation> GetObjectsForCreation(Word2MFilesAction action,
            Dictionary<ObjVerEx, List<PropertyValue>> updates,
            List<List<PropertyValue>> rowOrColumnProperties
        )
        {
            var objectsForCreation = new List<ObjectForCreation>();

            // A null flag counts as false and gives an empty list. A missing object type or class
            // also returns an empty list, logged only at Trace level.
            if (action.CreateIfNotExists ?? false)
            {
                if (action.ObjType == null)
                {
                    _log.Trace("No object type is defined for creating new objects in action [{ActionName}].",
                        action.Name
                    );
                    return objectsForCreation;
                }

                if (action.NewObjectClass == null)
                {
                    _log.Trace("No class is defined for creating new objects in action [{ActionName}].",
                        action.Name
                    );
                    return objectsForCreation;
                }

                foreach (var objectProperties in rowOrColumnProperties)
                {
                    // ContainsValue uses List's default reference equality, so only the very
                    // instances stored in updates are skipped; an equal copy would still be
                    // created.
                    if (!updates.ContainsValue(objectProperties))
                    {
                        var propValuesForCreate = new PropertyValues();
                        // Class comes first, then the mapped properties in list order; index -1
                        // appends.
                        var classProp = new PropertyValue { PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass };
                        classProp.TypedValue?.SetValue(MFDataType.MFDatatypeLookup, action.NewObjectClass.ID);
                        propValuesForCreate.Add(-1, classProp);
                        foreach (var prop in objectProperties)
                        {
                            propValuesForCreate.Add(-1, prop);
                        }

                        var objectForCreation = new ObjectForCreation(
                            action.ObjType.ID,
                            propValuesForCreate
                        );
                        objectsForCreation.Add(objectForCreation);
                    }
                }
            }

            return objectsForCreation;
        }

        public static void HandleObjectCreations(this UncommittedRuleModifications modifications, List<ObjectForCreation> objectsForCreation)
        {
            foreach (var objectForCreation in objectsForCreation)
            {
                // One modification per object. The null-conditional calls skip the add whenever
                // either list is null.
                var modification = new UncommittedModification();
                modification.ObjectsForCreation?.Add(objectForCreation);
                modifications.Modifications?.Add(modification);
            }
        }
    }
}
