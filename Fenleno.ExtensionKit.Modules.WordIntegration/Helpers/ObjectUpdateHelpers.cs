/*
 * Turns table values taken from a Word action into pending M-Files object updates.
 * GetObjectsForUpdate pairs each target object with the first row or column of property values
 * that satisfies any configured match condition. It uses the column conditions when the action is
 * vertical and the row conditions otherwise. HandleObjectUpdates takes a dictionary of that same
 * shape and appends one modification to the rule's modification list for each target whose values
 * would change.
 */
using MFiles.VAF.Common;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles.ColumnMappings;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles.RowMappings;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Helpers
{
    public static class ObjectUpdateHelpers
    {
        /// <summary>
        /// Works by mutating the modifications object passed in and returns nothing, so callers see
        /// results only through its Modifications list.
        /// </summary>
        public static void HandleObjectUpdates(this UncommittedRuleModifications modifications,        
            Dictionary<ObjVerEx, List<PropertyValue>> updates
            )
        {
            // A null dictionary is treated as empty, so the loop runs zero times and no
            // modification is added.
            if(updates == null)
            {
                updates = new Dictionary<ObjVerEx, List<PropertyValue>>();
            }

            foreach (var update in updates)
            {
                var properties = update.Value;
                var target = update.Key;

                if (target == null)
                {
                    continue;
                }

                // Targets whose proposed values do not differ from their current version are
                // skipped, so no modification is recorded for them.
                if (!ObjectHelpers.WasAnyPropertyModifiedOrDeleted(target.ObjVer, target.Properties,
                    properties,
                    null))
                {
                    continue;
                }

                var changed = new UncommittedModification(
                    null,
                    null,
                    null
                    );

                var objectsForUpdate = changed.ObjectsForUpdate;

                if (objectsForUpdate != null)
                {
                    // The object is identified by the string from TryGetObjIDString and carries
                    // the whole property list for its matched row or column.
                    objectsForUpdate.Add(
                        new ObjectForUpdate(
                            target.TryGetObjIDString(),
                            properties
                        ));
                }

                var modificationList = modifications.Modifications;
                // When the rule has no modification list, the modification built for this target
                // is dropped. The loop still moves on to the remaining targets.
                if(modificationList == null)
                {
                    continue;
                }

                modificationList.Add(changed);
            }            
        }

        /// <summary>
        /// Pairs each target with the first row or column of table values that matched it, and
        /// leaves unmatched targets out.
        /// </summary>
        public static Dictionary<ObjVerEx, List<PropertyValue>> GetObjectsForUpdate(
            Config.MFiles.Word2MFilesAction action,
            IEnumerable<ObjVerEx> targets,
            List<List<PropertyValue>> rowOrColumnProperties,
            Dictionary<string, List<string>> statusFieldValues
            )
        {
            // For a vertical action the candidates are columns, so the index passed to Matches is
            // the column position.
            if (action.IsVertical)
            {
                var conditions = action.ColumnMatchTargetConfig;

                // With no conditions configured, Any is false for every candidate, so no target
                // matches and an empty dictionary is returned.
                if ( conditions == null)
                {
                    conditions = Enumerable.Empty<ColumnMatchTargetObjBy>();
                }

                // Each target is paired with its first matching column only; later matches are
                // ignored. A target listed more than once keeps its first pairing.
                return targets
                    .SelectMany(target =>
                        rowOrColumnProperties
                            .Select((obj, index) => new
                            {
                                obj = obj,
                                index = index
                            }).Where(
                                x => conditions.Any(
                                    condition => condition.Matches(
                                        target, x.obj, x.index,
                                        statusFieldValues
                                        )
                                    )
                                ).Take(1).ToDictionary(
                                    x => target,
                                    x => x.obj
                                    )
                                    
                    ).GroupBy(x => x.Key).ToDictionary(
                        g => g.Key,
                        g => g.First().Value
                    );
            }

            // Horizontal actions match against rows. For example, if target A matches rows 1 and 2
            // and target B matches none, the result is {A: row 1} and B is left out.
            var rowMatchConditions = action.RowMatchTargetConfig;

            // As with columns, a missing row configuration leaves every target unmatched and the
            // result empty.
            if(rowMatchConditions == null)
            {
                rowMatchConditions = Enumerable.Empty<RowMatchTargetObjBy>();
            }

            // Each target is paired with its first matching row only; later matches are ignored.
            // A target listed more than once keeps its first pairing.
            return targets
                .SelectMany(target =>
                    rowOrColumnProperties
                        .Select((obj, index) => new
                        {
                            obj = obj,
                            index = index
                        }).Where(
                            x => rowMatchConditions.Any(
                                condition => condition.Matches(
                                    target, x.obj, x.index,
                                    statusFieldValues
                                    )
                                )
                            ).Take(1).ToDictionary(
                                x => target,
                                x => x.obj
                                )
                                
                          ).GroupBy(x => x.Key).ToDictionary(
                              g => g.Key,
                              g => g.First().Value
                          );
        }   
    }
}
