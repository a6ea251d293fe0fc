/*
 * Runs a rule's enabled Word-to-M-Files actions against a source object and its Word file. It
 * collects property updates for each target object and a list of objects to create, and does not
 * write to the vault itself. ExecuteMFilesActions loops over the actions and hands each one to
 * ExecuteMFilesActionByActionType. A single-value action resolves its targets and reads their
 * properties. A range action reads a block of table cells, maps it to property sets and splits
 * those into updates and creations. Every action's results are merged into one shared updates
 * dictionary and one creation list, and failures are rethrown or collected for the common error
 * handler depending on the rule's settings.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Integrations;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.WordIntegration.Exceptions;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles;
using Fenleno.ExtensionKit.Modules.WordIntegration.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles.ColumnMappings;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles.RowMappings;
using Fenleno.WordIntegration.MFiles;
using MFiles.VAF.Configuration;
using Fenleno.WordIntegration.Core;
using Fenleno.VAF.Helpers.Core;
using Fenleno.WordIntegration.Core;
using Integration = Fenleno.ExtensionKit.Common.Integrations;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Actions
{
    public static class MFilesActions
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Both out collections are created on every call, so callers get empty collections, not
        /// null, when the rule is null or has no enabled actions.
        /// </summary>
        public static void ExecuteMFilesActions(WordIntegrationsRule rule, ObjVerEx source,
            ObjectFile objFile, out Dictionary<ObjVerEx, List<PropertyValue>> updates, out List<ObjectForCreation> objectsForCreation)
        {
            updates = new Dictionary<ObjVerEx, List<PropertyValue>>();
            objectsForCreation = new List<ObjectForCreation>();

            // A null rule or a null action list yields an empty array, so the loop below runs zero
            // times.
            var ruleActions = rule?.Word2MFilesAction?.Where(a => a.Enabled).ToArray() ?? Array.Empty<Word2MFilesAction>(); //only enabled actions
            var availableRuleActions = rule?.Word2MFilesAction?.Where(a => a.Enabled).ToArray() ?? Array.Empty<Word2MFilesAction>();

            // With no enabled action the method returns before HandleErrors, so the error handler
            // only runs when at least one action is attempted, which also means rule is non-null
            // inside the loop.
            if (!ruleActions.Any())
            {
                if(!availableRuleActions.Any())
                {
                Logger.Trace("No M-Files actions specified.");
                return;
                }
            }

            // Holds the exceptions of actions that failed under a Continue behaviour; they reach
            // the common error handler once the loop ends.
            List<Exception> warnings = new List<Exception>(); //here we will collect all warnings

            int actionIdx = 0;
            // An index is kept instead of foreach because the helpers and ActionName take the
            // array plus a position.
            while (actionIdx < ruleActions.Length)
            {

                try
                {
                    ExecuteMFilesActionByActionType(rule, source, objFile, updates, objectsForCreation, ruleActions, actionIdx);
                }
                 catch (Exception ex)
                {
                    // Under a rule-level Stop, the exception propagates and no later action runs;
                    // HandleErrors is skipped and the updates gathered so far stay in the out
                    // dictionary.
                    if (rule.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                        throw;

                    Logger.Warn(ex, "Error executing rule {Rule} action {ActionName} on object {Obj}, version {ObjVer}.",
                        ActionName(ruleActions, actionIdx), ruleActions[actionIdx].Name, source?.TryGetObjIDString(), source?.TryGetObjVerString());

                    warnings.Add(ex);  //we collect the warning

                    // A property-level Stop drops every update collected so far, including those
                    // from earlier successful actions, and ends the loop. objectsForCreation is
                    // kept, and the warning still goes to HandleErrors.
                    if (rule.PropertyErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                    {
                        Logger.Error(ex, "Error setting property {Property}. Stopping rule execution because property error handling behaviour set to Stop.", ruleActions[actionIdx]?.Property);
                        updates.Clear();
                        break;
                    }

                    Logger.Warn(ex, "Error setting property {Property}. Continuing rule execution because error handling behaviour set to Continue.", ruleActions[actionIdx]?.Property);
                }

                actionIdx++;
            }
            // Runs once after all actions, with whatever updates survived and every collected
            // warning.
            Integration.IntegrationsErrors.HandleErrors(rule, source, updates, warnings);
        }

        /// <summary>
        /// Single M-Files action.
        /// </summary>
        private static IEnumerable<PropertyValue> ExecuteMFilesAction(string ruleName, ObjVerEx source,
            ObjectFile objFile, int timeout, Word2MFilesAction[] ruleActions, int actionIdx, out IEnumerable<ObjVerEx> targets)
        {
            try
            {
                // When no target object is found, the method returns an empty sequence without
                // reading the Word file. Any exception, including one from the target search, is
                // wrapped in a WordActionException that carries the rule and action names.
                targets = ToMFilesActionRule.GetTargetObjects(source, ruleActions is not null ? ruleActions[actionIdx] : null, timeout);
                if (targets == null || !targets.Any()) //we should fill property target, no objects are found => no properties can be filled, return empty list
                    return Enumerable.Empty<PropertyValue>();

                List<PropertyValue> propertyValues = Word2MFilesHelpers.Word2MFilesProperties(source, objFile, ruleActions is not null ? ruleActions[actionIdx] : null);
                // A null property list becomes empty, so the found targets are still registered
                // for update with no property changes.
                return propertyValues ?? new List<PropertyValue>(); //if null, we return empty list. We accomplish default behaviour. If there are no properties for update => just update the objects.
                
            }
            catch (Exception ex)
            {
                throw new WordActionException($"Error executing rule '{ruleName}' action {ActionName(ruleActions, actionIdx)}. ", ex);
            }
        }

        /// <summary>
        /// Execute M-Files action based on action type of the Word2MFiles action.
        /// </summary>
        private static void ExecuteMFilesActionByActionType(WordIntegrationsRule rule, ObjVerEx source,
            ObjectFile objFile, Dictionary<ObjVerEx, List<PropertyValue>> updates, List<ObjectForCreation> objectsForCreation,
            Word2MFilesAction[] ruleActions, int actionIdx)
        {
            // A null entry in the action array is skipped without a warning.
            var actions = ruleActions[actionIdx];
            if (actions is null)
                return;

            if (!ruleActions[actionIdx].IsRangeActionType)
            {
                // The search timeout falls back to 60 when the rule is null.
                IEnumerable<PropertyValue> propertyValues = ExecuteMFilesAction(rule?.Name, source, objFile, rule?.SearchTimeout ?? 60, ruleActions, actionIdx, out IEnumerable<ObjVerEx> targets);
                Integration.Helpers.AddNewUpdates(updates, targets?.ToList(), propertyValues?.ToList());

                // The logged count is the size of the shared dictionary, so it includes targets
                // added by earlier actions, not just this one.
                Logger.Info("Word action {ActionName} will try to update {ObjectsUpdated} object(s) in M-Files.",
                    ActionName(ruleActions, actionIdx), updates?.Count);
                return;
            }
            // Range actions search their targets once and then match them against the table data.
            List<ObjVerEx> rangeTargets = ToMFilesActionRule.GetTargetObjects(source, ruleActions[actionIdx], rule?.SearchTimeout ?? 60);
            Word2MFilesRange(source, objFile, ruleActions, actionIdx, rangeTargets, out var updatesFromRange, out var newObjects);
            // Source-derived properties are added after the range read but before the merge, so
            // they only touch this action's results.
            AddPropertiesFromSourceObj(source, ruleActions, actionIdx, updatesFromRange, newObjects);
            Integration.Helpers.AddNewUpdatesFromRangeAction(updates, updatesFromRange);

            Integration.Helpers.AddNewObjectsForCreation(objectsForCreation, newObjects);
            Logger.Info("Word action {ActionName} will try to update {ObjectsUpdated} and create {ObjectsCreated} object(s) in M-Files.",
                    ActionName(ruleActions, actionIdx), updates?.Count, objectsForCreation?.Count);
        }

        private static void AddPropertiesFromSourceObj(ObjVerEx source, Word2MFilesAction[] ruleActions, int actionIdx,
            Dictionary<ObjVerEx, List<PropertyValue>> updatesFromRange, List<ObjectForCreation> newObjects)
        {
            // Each source property setter is evaluated once against the source object; the
            // resulting values are then added to every range update and every new object.
            MFPropertyValuesBuilder _builder = new MFPropertyValuesBuilder(source?.Vault);
            foreach (PropertySetterFromSource prop in ruleActions[actionIdx].Properties ?? new List<PropertySetterFromSource>())
            {
                if (prop is not null)
                    _builder.Values?.Add(-1, prop.CreatePropertyValue(source, null));
            }
            // When no setter produced a value, the range results are left unchanged.
            if (_builder.Values?.Count > 0)
            {
                foreach (List<PropertyValue> prop in updatesFromRange.Select(upd => upd.Value))
                {
                    foreach (PropertyValue propval in _builder.Values)
                    {
                        prop.Add(propval);
                    }
                }
                foreach (ObjectForCreation newObject in newObjects)
                {
                    foreach (PropertyValue propval in _builder.Values)
                    {
                        newObject.Properties.Add(-1, propval);
                    }
                }
            }
        }


        /// <summary>
        /// Evaluates the value for property update/create from word file (column/row export or column/row match export) 
        /// and gets objects for update/create from rule target configuration where search query is matching the value.
        /// </summary>
        /// <param name="source">Source object.</param>
        /// <param name="file">Word <see cref="ObjectFile"/>.</param>
        /// <param name="targets">Target objects.</param>
        /// <param name="objectsForCreation">Non-existing objects for creation.</param>
        /// <param name="updates">Updates.</param>
        /// <exception cref="ArgumentNullException" />
        /// <exception cref="ArgumentOutOfRangeException" />
        /// <exception cref="InvalidOperationException" />
        private static void Word2MFilesRange(ObjVerEx source, ObjectFile file, Word2MFilesAction[] ruleActions, int actionIdx, IEnumerable<ObjVerEx> targets,
            out Dictionary<ObjVerEx, List<PropertyValue>> updates, out List<ObjectForCreation> objectsForCreation)
        {
            // Fresh collections hold only this action's results; the caller merges them into the
            // shared ones.
            updates = new Dictionary<ObjVerEx, List<PropertyValue>>();
            objectsForCreation = new List<ObjectForCreation>();
            Word2MFilesAction action = ruleActions[actionIdx];

            // The reader gets the file-system name of the file, the table wildcards, the cell
            // bounds, whether the header row holds column names, the orientation and the
            // increment, and returns one WordData per block read.
            IEnumerable<WordData> data = new WordMFilesReader(source)
                .ReadCellsRange(file.GetNameForFileSystem(), action.TablesWildcards, action.StartRow, action.StartColumn,
                action.LastRow, action.LastColumn, action.ColumnNamesInFirstRow, action.IsVertical, action.Increment);

            // Only a null result counts as no data; an empty sequence simply skips the loop.
            bool isAnyDataFound  = data is not null;
            if (!isAnyDataFound)
            {
                Logger.Trace("Word action {ActionName} found no data in word file {FileTitle}.", ActionName(ruleActions, actionIdx), file.Title);
                return;
            }

            foreach (WordData d in data)
            {
                var values = Word2MFilesHelpers.MapValuesToProperties(source, action, ActionName(ruleActions, actionIdx), d,
                    out List<PropertyValue> propValuesForCreation, out List<PropertyValue> propValuesForUpdate);

                //this is the data about row/column status fields that we will also save to check for deviations: 
                var newStatusFieldValue = action.IsVertical ? MapColumnStatusFieldValues(action, d) : MapRowStatusFieldValues(action, d);

                // A null mapping ends the whole range action, so later blocks are not processed;
                // results from earlier blocks stay in the out collections.
                if (values is null)
                {
                    Logger.Trace("Word action {ActionName} failed to map property values from word file {FileTitle}.", ActionName(ruleActions, actionIdx), file.Title);
                    return;
                }

                // The number of property sets equals the longest mapped value list. For example,
                // mapped lists of 3 and 2 values give 3 sets, and the third set holds only the
                // first property's third value plus the fixed values. With no mapped values but
                // some fixed ones, one set is still built. An empty map gives a Max of null, which
                // becomes 0.
                int valuesMax = values.Max(p => p.Value?.Count) ?? 0;
                if (valuesMax == 0 && (propValuesForCreation.Count > 0 || propValuesForUpdate.Count > 0)) {
                    valuesMax = 1;
                }
                List<List<PropertyValue>> propertySets = new List<List<PropertyValue>>();
                for (int pvi = 0; pvi < valuesMax; pvi++)
                {
                    // ElementAtOrDefault returns null for lists shorter than pvi + 1, and those
                    // nulls are filtered out instead of becoming empty properties.
                    var propertySet = values.Select(p => p.Value.ElementAtOrDefault(pvi)).Where(t => t is not null).ToList();
                    // The creation-only and update-only values are appended to every set, so each
                    // object built from this block gets them.
                    propertySet.AddRange(propValuesForCreation);
                    propertySet.AddRange(propValuesForUpdate);
                    propertySets.Add(propertySet);
                }

                // Updates are merged before creation because GetObjectsForCreation receives the
                // updates dictionary, which by then includes this block's matches.
                Integration.Helpers.AddNewUpdatesFromRangeAction(updates, ObjectUpdateHelpers.GetObjectsForUpdate(action, targets, propertySets, newStatusFieldValue));
                Integration.Helpers.AddNewObjectsForCreation(objectsForCreation, ObjectCreateHelpers.GetObjectsForCreation(action, updates, propertySets));
            }
        }

        /// <summary>
        /// Maps status fields data in for each table (with actions column mapping) in vertical arrangement.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="data"></param>
        private static Dictionary<string, List<string>> MapColumnStatusFieldValues(Word2MFilesAction action, WordData data)
        {
            // Keys are the status field names as strings; each value lists one cell per object in
            // the block.
            var statusFieldValues = new Dictionary<string, List<string>>();
            if (action.ColumnMatchTargetConfig is null)
                return statusFieldValues;

            foreach (ColumnMatchTargetObjBy matchTarget in action.ColumnMatchTargetConfig) {
                foreach (ColumnStatusFieldProperty condition in matchTarget.ColumnStatusFieldPropertyCondition) {
                    ColumnStatusFieldValues(action, data, statusFieldValues, condition);
                    }
                }
            return statusFieldValues;
        }

        private static void ColumnStatusFieldValues(Word2MFilesAction action, WordData data, Dictionary<string, List<string>> statusFieldsData, ColumnStatusFieldProperty condition) {
            // Conditions without a status field add no entry.
            if (condition.Field == StatusFieldTypeExt.None)
                return;

            List<string> columnData = new List<string>();

            // Reads one cell per object from row WordRow. For example, 6 columns with
            // ColumnsForOneObject 2 read columns 0, 2 and 4, giving three entries.
            for (int c = 0; c < data.Columns; c += action.ColumnsForOneObject)
            {
                columnData.Add(data[condition.WordRow, c].ToString());
            }
            // The first condition for a given field wins; a later condition with the same field,
            // even under another match target, still builds its list but does not replace the
            // stored one.
            if (!statusFieldsData.ContainsKey($"{condition.Field}"))
                statusFieldsData.Add($"{condition.Field}", columnData);
        }

        /// <summary>
        /// Maps status fields data in for each table (with actions row mapping) in horizontal arrangement.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="data"></param>
        private static Dictionary<string, List<string>> MapRowStatusFieldValues(Word2MFilesAction action, WordData data)
        {
            // Horizontal counterpart of MapColumnStatusFieldValues; it returns an empty dictionary
            // when no row match config is set.
            var statusFieldValues = new Dictionary<string, List<string>>();
            if (action.RowMatchTargetConfig is null)
                return statusFieldValues;

            foreach (RowMatchTargetObjBy matchTarget in action.RowMatchTargetConfig)
            {
                foreach (RowStatusFieldProperty condition in matchTarget.RowStatusFieldPropertyCondition)
                {
                    RowStatusFieldValues(action, data, statusFieldValues, condition);
                }
            }
            return statusFieldValues;
        }
 
        private static void RowStatusFieldValues(Word2MFilesAction action, WordData data, Dictionary<string, List<string>> statusFieldsData, RowStatusFieldProperty condition)
        {
            // Conditions without a status field add no entry.
            if (condition.Field == StatusFieldTypeExt.None)
                return;

            List<string> rowData = new List<string>();

            // Steps through the rows in strides of RowsForOneObject, up to the row count.
            // Each entry is the cell in WordColumn of the first row
            // of one object's block.
            for (int r = 0; r < data.Rows; r += action.RowsForOneObject)
            {
                // For example, 7 rows with RowsForOneObject 3 read rows 0, 3 and 6, giving three
                // entries.
                rowData.Add(data[r, condition.WordColumn].ToString());
            }
            // As with columns, the first list stored for a field is kept and later duplicates are
            // ignored.
            if (!statusFieldsData.ContainsKey($"{condition.Field}"))
                statusFieldsData.Add($"{condition.Field}", rowData);
        }

        /// <summary>
        /// Falls back to a position-based label when the action or its name is null, e.g.
        /// "Action[2]" for the third action, so log lines and exception messages always name the
        /// action.
        /// </summary>
        private static string ActionName(Word2MFilesAction[] ruleActions, int actionIdx)
        {
            string actionName = ruleActions[actionIdx]?.Name;
            if(actionName is null)
            {
                actionName = $"Action[{actionIdx}]";
            }
            return actionName;
        }
    }
}
