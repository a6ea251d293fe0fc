/*
 * Reads an Excel file attached to an M-Files object and turns its cells either into property
 * changes on vault objects or into rows written to a SQL database, depending on the rule's target
 * type. ExecuteRuleInMemory picks the rule's matching file and dispatches on the target type.
 * Database actions read a cell range and pass it to an SQL writer. M-Files actions either put one
 * cell or list into a property of found targets, or read a range where each row or column becomes
 * an object that is matched to a target or queued for creation. Vault changes are not saved here
 * but returned as UncommittedRuleModifications, whereas database writes happen during execution.
 * The rule's error handling settings decide whether a failing action rethrows, stops the remaining
 * actions or is recorded on an error property.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Aspose.Cells;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using Fenleno.ExcelIntegration.MFiles;
using Fenleno.ExcelIntegration.MFiles.Configuration;
using Fenleno.ExcelIntegration.Sql;
using Fenleno.ExcelIntegration.Sql.Configuration;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Integrations;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.Database;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.DuplicateDetection;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles.ColumnMappings;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles.Helpers;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Exceptions;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExcelIntegration.Core;
using Fenleno.ExcelIntegration.Core.Common;
using ColumnMapping = Fenleno.ExcelIntegration.MFiles.Configuration.ColumnMapping;
using IntegrationsHelpers = Fenleno.ExtensionKit.Common.Integrations.Helpers;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration
{
    /// <summary>
    /// Trigger-based module whose rules name an Excel file pattern and a target; all the work is
    /// done by the static helpers below, and the class declares no instance fields of its own.
    /// </summary>
    public class ExcelIntegrationModule : TriggerBasedModuleHybrid<Config.Configuration, ExcelIntegrationRuleGroup, ExcelIntegrationRule, AdvancedModuleSettings>
    {
        //Static logger instance
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();


        #region Module Definition

        /// <summary>
        /// Module identity values returned to the base class.
        /// </summary>
        public override ushort EventId => 8200;
        public override string Key => "ExcelIntegration";
        public override string Name => "Excel Reader";
        public override string Description => "Excel reader.";

        #endregion


        #region Constructors and Destructors

        /// <summary>
        /// All arguments are passed unchanged to the base class; the module adds no construction
        /// logic.
        /// </summary>
        public ExcelIntegrationModule(IApplicationLicense license, Config.Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, MFiles.VAF.AppTasks.TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager) { }

        #endregion


        /// <summary>
		/// Executes an <see cref="ExcelIntegrationRule"/> rule.
		/// </summary>
		/// <param name="triggerObj">The object that triggers the rule execution.</param>
		/// <param name="vaultSearch">The search that triggers the rule (if any).</param>
		/// <param name="rule">Rule</param>
		/// <param name="matchType">The match type.</param>
		/// <param name="executionContext">Indicates in which context is this rule being executed (M-Files SaveAs, M-Files StateChange, Scheduled, etc.)</param>
		/// <returns>Modifications produced by the rule</returns>
        protected override UncommittedRuleModifications ExecuteRuleInMemory(ObjVerEx triggerObj, ObjVerEx vaultSearch, ExcelIntegrationRule rule, TriggerMatchType matchType, ExtensionKit.Common.ExecutionContext executionContext, int currentUserID = -1)
        {
            // Pushes the rule name and its business-critical flag into the NLog scope so every log
            // line written while this rule runs carries them; the using blocks pop them on exit,
            // also when an exception escapes.
            using (ScopeContext.PushProperty("Rules", new[] { rule?.Name }))
            using (ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                // The result is built before the guard so that a missing trigger, a missing rule
                // or a disabled rule still returns an empty modification set tied to the rule and
                // IDs instead of null.
                UncommittedRuleModifications result = new UncommittedRuleModifications(rule, triggerObj?.ObjID, vaultSearch?.ObjID);
                if (triggerObj == null || rule == null || !rule.Enabled)
                {
                    return result;
                }

                // Runs the whole read-and-map pipeline; exceptions rethrown under a Stop error
                // behaviour propagate out of this method unchanged.
                ExecuteExcelActions(rule, triggerObj, out var updates, out var objectsForCreation);

                updates = updates ?? new Dictionary<ObjVerEx, List<PropertyValue>>();

                foreach (var updatedObject in updates)
                {
                    // obj is a target object and objProperties is the list of values meant for it,
                    // which is compared against its current properties.
                    ObjVerEx? obj = updatedObject.Key;
                    var objProperties = updatedObject.Value;

                    // Objects whose new values equal their current ones are dropped here, so a
                    // rerun on an unchanged workbook produces no update entry for them.
                    if (obj == null || !ObjectHelpers.WasAnyPropertyModifiedOrDeleted(obj.ObjVer, obj.Properties, objProperties, null))
                    {
                        continue;
                    }

                    // Each updated object gets its own UncommittedModification, and so does each
                    // new object in the next loop, rather than one grouped modification.
                    var modifications = new UncommittedModification(null, null, null);
                    modifications.ObjectsForUpdate?.Add(new ObjectForUpdate(obj.TryGetObjIDString(), objProperties));
                    result.Modifications?.Add(modifications);
                }

                foreach (var objectForCreation in objectsForCreation)
                {
                    var modifications = new UncommittedModification(null, null, null);
                    modifications.ObjectsForCreation?.Add(objectForCreation);
                    result.Modifications?.Add(modifications);
                }

                return result;
            }
        }

        private static void ExecuteExcelActions(ExcelIntegrationRule rule, ObjVerEx source, out Dictionary<ObjVerEx, List<PropertyValue>> updates, out List<ObjectForCreation> objectsForCreation)
        {
            // Both outputs are assigned first so every early return below yields empty, non-null
            // collections.
            updates = new Dictionary<ObjVerEx, List<PropertyValue>>();
            objectsForCreation = new List<ObjectForCreation>();

            bool missingRuleOrSource = rule == null
                || source == null;
            if (missingRuleOrSource == true)
            {
                _logger.Trace("No rule or source object matches the specified configuration");
                return;
            }


            // Finds the right file which the user searches.
            var filenameWildcards = rule.FilenameWildcards?.ToArray();
            // Picks one file of the source object using the rule's wildcards; which file wins when
            // several match is decided inside GetFileFromObject.
            var objFile = ObjectHelpers.GetFileFromObject(source, filenameWildcards);
            if (objFile == null)
            {
                _logger.Trace("No files on object {ObjId}, version {ObjVer} match the specified filename wildcards {FilenameWildcards}", source.TryGetObjIDString(), source.TryGetObjVerString(), rule.FilenameWildcards);
                return;
            }

            // Determines which actions to execute based on the target type
            switch (rule.TargetType)
            {
                // M-Files targets can both update and create objects; database targets only
                // produce updates, and those are the error-property values of the source.
                case ExcelIntegrationTargetType.MFiles:
                    ExecuteMFilesActions(rule, source, objFile, out updates, out objectsForCreation);
                    break;
                case ExcelIntegrationTargetType.Database:
                    ExecuteDatabaseActions(rule, source, objFile, out updates);
                    break;
                default:
                    // Any other target type aborts the rule regardless of the error handling
                    // settings.
                    throw new ExcelActionException("Invalid target type");
            }
        }


        #region Execute Database Actions
        private static void ExecuteDatabaseActions(ExcelIntegrationRule? rule, ObjVerEx source, ObjectFile objFile, out Dictionary<ObjVerEx, List<PropertyValue>> updates)
        {
            updates = new Dictionary<ObjVerEx, List<PropertyValue>>();

            // Disabled actions are filtered out first, so the index i passed on below counts only
            // enabled actions, not positions in the configuration.
            var ruleActions = rule?.Excel2DatabaseActions != null ? rule?.Excel2DatabaseActions.Where(a => a.Enabled).ToArray() : Array.Empty<Excel2DatabaseAction>();
            ruleActions = ruleActions ?? Array.Empty<Excel2DatabaseAction>();

            if (!ruleActions.Any())
            {
                _logger.Trace("No database actions specified");
                return;
            }
            for (int i = 0; i < ruleActions.Length; i++)
            {
                var ruleAction = ruleActions[i];
                if (ruleAction == null)
                {
                    continue;
                }

                // A rule without an explicit behaviour is treated as Stop. With Stop the helper
                // rethrows and nothing below runs; otherwise it returns false and hands back an
                // error property built from the exception.
                if (!TryUpdateDatabaseFromExcel(source, objFile, new ArrayItem<Excel2DatabaseAction>(ruleAction, i), rule?.Name, rule?.ErrorHandlingBehaviour ?? ErrorHandlingBehaviour.Stop, rule?.ErrorProperty, out var errorProperty))
                {
                    // After a failure the error property is recorded on the source and the
                    // remaining actions are skipped.
                    if (errorProperty != null)
                    {
                        updates[source] = new List<PropertyValue>() { errorProperty };
                    }

                    return;
                }

                // On success the cleared error value replaces any earlier entry for the source, so
                // with several actions only the last one's value remains in updates.
                if (errorProperty != null)
                {
                    updates[source] = new List<PropertyValue>() { errorProperty };
                }
            }
        }
        #endregion


        #region Execute MFiles Actions

        private static void ExecuteMFilesActions(ExcelIntegrationRule? rule, ObjVerEx source, ObjectFile objFile, out Dictionary<ObjVerEx, List<PropertyValue>> updates, out List<ObjectForCreation> objectsForCreation)
        {
            updates = new Dictionary<ObjVerEx, List<PropertyValue>>();
            objectsForCreation = new List<ObjectForCreation>();

            // As in the database path, only enabled actions are kept and i counts positions among
            // them.
            var ruleActions = rule?.Excel2MFilesActions != null ? rule?.Excel2MFilesActions.Where(a => a.Enabled).ToArray() : Array.Empty<Excel2MFilesAction>();
            ruleActions = ruleActions ?? Array.Empty<Excel2MFilesAction>();

            if (!ruleActions.Any())
            {
                _logger.Trace("No M-Files actions specified");
                return;
            }

            // Collects the errors of actions that failed under a non-Stop rule behaviour; they are
            // handed to HandleErrors after the loop.
            List<Exception> exceptions = new List<Exception>();

            for (int i = 0; i < ruleActions.Length; i++)
            {
                try
                {
                    ExecuteMFilesActionByActionType(rule, source, objFile, updates, objectsForCreation, ruleActions, i);
                }
                catch (Exception ex)
                {
                    // Rule-level Stop rethrows the caught exception as is: the
                    // ExcelActionException from ExecuteMFilesAction for single-value actions, or
                    // the unwrapped error from the range path.
                    if (rule?.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                        throw;

                    // Logged as a warning with rule, action and object identity before the
                    // property-level behaviour is checked.
                    _logger.Warn(ex, "Error executing rule {Rule} action [{Action}] on object {Obj}, version {ObjVer}", rule?.Name, ruleActions?[i].Name, source?.TryGetObjIDString(), source?.TryGetObjVerString());
                     
                    exceptions.Add(ex);

                    // Property-level Stop ends the loop and discards updates from earlier,
                    // successful actions as well, while objects already queued for creation are
                    // kept.
                    if (rule != null && rule.PropertyErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                    {
                        _logger.Error(ex, $"Error setting property {ruleActions[i]?.Property}. Stopping rule execution because property error handling behaviour set to Stop.");
                        updates.Clear();
                        break;
                    }

                    // Under Continue the failed action contributes nothing and the next action
                    // runs with the updates gathered so far.
                    _logger.Warn(ex, "Error setting property {Property}. Continuing rule execution because error handling behaviour set to Continue", new object[] {ruleActions?[i]?.Property});
                }
            }

            // Runs also when the exception list is empty; what it adds to updates is decided
            // inside HandleErrors.
            IntegrationsErrors.HandleErrors(rule, source, updates, exceptions);
        }

        private static void ExecuteMFilesActionByActionType(ExcelIntegrationRule? rule, ObjVerEx source, ObjectFile objFile, Dictionary<ObjVerEx, List<PropertyValue>> updates, List<ObjectForCreation> objectsForCreation,
            Excel2MFilesAction[] ruleActions, int actionIdx)
        {
            // A null entry in the action array ends this call quietly, as if no action were
            // configured.
            bool actionNotAvailable = ruleActions?[actionIdx] == null;
            if (actionNotAvailable)
            {
                _logger.Trace("Rule configured [{Rule}] found no actions", rule?.Name);
                return;
            }

            // Non-range actions put one read value into the properties of every found target;
            // range actions turn each row or column into its own object.
            bool isActionRangeType = ruleActions[actionIdx].IsRangeActionType;
            if (!isActionRangeType)
            {
                // The search timeout defaults to 60 when the rule has none; the range search below
                // uses the same default.
                var properties = ExecuteMFilesAction(
                    rule?.Name,
                    source,
                    objFile,
                    rule?.SearchTimeout ?? 60,
                    ruleActions,
                    actionIdx,
                    out var targets);

                // Pairs the found targets with the same property list; merging with entries
                // already in updates is left to AddNewUpdates.
                IntegrationsHelpers.AddNewUpdates(updates, targets?.ToList(), properties?.ToList());
                return;
            }


            // Range targets are searched before the file is read; Excel2MFilesRange then assigns
            // rows or columns to them.
            var actionTargets = GetTargetObjects(source, ruleActions?[actionIdx], rule?.SearchTimeout ?? 60);

            Excel2MFilesRange(
                source,
                objFile,
                ruleActions?[actionIdx],
                actionTargets,
                out var updatesFromRange,
                out var newObjects);

            // Runs after the range mapping so the source-derived values are appended to every
            // matched update list and every new object.
            AddPropertiesFromSourceObj(source, ruleActions, actionIdx, updatesFromRange, newObjects);
            IntegrationsHelpers.AddNewUpdatesFromRangeAction(updates, updatesFromRange);
            IntegrationsHelpers.AddNewObjectsForCreation(objectsForCreation, newObjects);
        }

        private static void AddPropertiesFromSourceObj(ObjVerEx source, Excel2MFilesAction[] ruleActions, int actionIdx, Dictionary<ObjVerEx, List<PropertyValue>> updatesFromRange, List<ObjectForCreation> newObjects)
        {
            // Values are computed once from the source, and the same PropertyValue instances are
            // then appended to all targets and new objects.
            MFPropertyValuesBuilder propertiesToSet = new MFPropertyValuesBuilder(source != null ? source.Vault : null);

            foreach (var setter in ruleActions[actionIdx].Properties ?? new List<PropertySetterFromSource>())
            {
                if (setter == null)
                    continue;

                // Index -1 appends to the end of the M-Files PropertyValues collection.
                propertiesToSet.Values?.Add(-1, setter.CreatePropertyValue(source, null));
            }

            // Without any setter values the range results are left untouched.
            if (propertiesToSet.Values == null || propertiesToSet.Values.Count <= 0)
                return;

            // Each value list of the range updates gets all setter values appended after its
            // mapped values.
            foreach (var updatePropList in updatesFromRange.Select(t => t.Value))
            {
                foreach (PropertyValue propValue in propertiesToSet.Values)
                {
                    updatePropList.Add(propValue);
                }
            }

            foreach (var objectForCreation in newObjects)
            {
                foreach (PropertyValue propertyValue in propertiesToSet.Values)
                {
                    objectForCreation.Properties.Add(-1, propertyValue);
                }
            }
        }

        private static IEnumerable<PropertyValue> ExecuteMFilesAction(string ruleName, ObjVerEx source, ObjectFile objFile, int timeout, Excel2MFilesAction[] ruleActions, int actionIdx, out IEnumerable<ObjVerEx> targets)
        {
            try
            {
                // An empty or null target list returns before the workbook is opened, so nothing
                // is read for actions without targets.
                List<ObjVerEx> targetsBySearch = GetTargetObjects(source, ruleActions?[actionIdx], timeout);

                targets = targetsBySearch;

                if (targets == null || !targets.Any())
                {
                    return Enumerable.Empty<PropertyValue>();
                }

                var results = Excel2MFilesProperties(source, objFile, ruleActions?[actionIdx]);
                // A null result is normalised to an empty list so the caller receives no null from
                // this path.
                results = results ?? new List<PropertyValue>();


                return results;
            }
            catch (Exception ex)
            {
                // Wraps any failure, including one from the target search, with rule and action
                // names so the caller's log lines identify the action.
                throw new ExcelActionException($"Error executing rule '{ruleName}' action [{ruleActions?[actionIdx].Name}]. ", ex);
            }
        }

        /// <returns>Can be null or an empty list</returns>
        private static List<ObjVerEx> GetTargetObjects(ObjVerEx source, Excel2MFilesAction? action, int timeout)
        {
            // Null input yields null, not an empty list.
            if (source == null || action == null)
            {
                return null;
            }
            if (action.ActionType != ActionType.Range)
            {
                // With SourceObject, the source itself is the only target. Otherwise the targets
                // found are kept only if they meet the target filter conditions.
                if (action.MapMode != CopyModeExt.SourceObject)
                {
                    return TargetSearch.GetTargets(source, action.TargetObj, timeout)?.Where(t => action.TargetObj != null && action.TargetObj.MatchesFilterConditions(t)).ToList();
                }
                else
                {
                    return new List<ObjVerEx>() { source };
                }
            }

            // Range actions use the search configuration on the action itself instead of the
            // target object search and filter above.
            return action.GetTargetObjectsBySearch(source, timeout)?.Where(t => action.TargetSearch != null).ToList();
        }

        private static void Excel2MFilesRange(ObjVerEx source, ObjectFile file, Excel2MFilesAction? action, IEnumerable<ObjVerEx> targets, out Dictionary<ObjVerEx, List<PropertyValue>> updates, out List<ObjectForCreation> objectsForCreation)
        {
            updates = new Dictionary<ObjVerEx, List<PropertyValue>>();
            objectsForCreation = new List<ObjectForCreation>();

            bool hasColNamesInFirstRow;
            // A horizontal range with several objects in one column is read without a header row;
            // when ColumnNamesInFirstRow is set, that row is removed later in
            // RemoveEmptyRowsFromHorizontalDataTable instead.
            if (action.ActionType == ActionType.Range && !action.IsVertical && action.MultipleObjectsInColumn)
            {
                hasColNamesInFirstRow = false;
            }
            else
            {
                hasColNamesInFirstRow = action.ColumnNamesInFirstRow;
            }

            var reader = new ExcelMFilesReader(source);

            // Arguments in order: file, sheet, start row and column, last row and column, header
            // flag, error skipping, mixed value types, orientation and named range.
            DataTable data = reader.ReadCellsRange(file.GetNameForFileSystem(), action.Sheet, action.StartRow, action.StartColumn, action.LastRow, action.LastColumn, hasColNamesInFirstRow, action.SkipErrorValues, action.MixedValueTypesInColumn, action.IsVertical, action.Range);
            if (data == null)
            {
                _logger.Trace("Rule action [{RuleAction}] found no data in excel file {FileTitle}", action.Name, file.Title);
                return;
            }

            // Must run before the status field mapping: in horizontal multi-object mode it deletes
            // the header row and blank rows from data, and the status lists are then built from
            // that same trimmed table.
            var propertyValues = MapValuesToProperties(source, action, data);
            // Vertical actions match targets by column conditions and the others by row
            // conditions, so the status lists are built from the matching condition set.
            var statusFieldValues = action.IsVertical ? MapColumnStatusFieldValues(action, data) : MapRowStatusFieldValues(action, data);

            if (propertyValues == null)
            {
                _logger.Trace("Rule action [{RuleAction}] failed to map property values from excel file {FileTitle}", action.Name, file.Title);
                return;
            }

            List<List<PropertyValue>> rowOrColumnProperties = new List<List<PropertyValue>>();
            // Turns the per-property value lists into one property list per object.
            GetRowOrColumnProperties(action, data, propertyValues, rowOrColumnProperties);

            // Values in the returned dictionary are the very list instances held in
            // rowOrColumnProperties.
            updates = GetObjectsForUpdate(action, targets, rowOrColumnProperties, statusFieldValues);

            // Must follow the update mapping, because a row is created only when its list is not
            // one of the update values.
            objectsForCreation = GetObjectsForCreation(action, updates, rowOrColumnProperties);

            // Applied after creation was decided, so rows that matched an existing object are
            // neither updated nor created.
            if (action.SkipExistingObjects)
            {
                updates.Clear();
            }
        }

        private static void GetRowOrColumnProperties(Excel2MFilesAction? action, DataTable? data, Dictionary<MFIdentifier, List<PropertyValue>> propertyValues, List<List<PropertyValue>> rowOrColumnProperties)
        {
            // Multi-object mode: every mapping holds one value per object, so object k takes the
            // k-th value of each mapping in mapping order. Example: mappings A and B with three
            // values each give [A0,B0], [A1,B1] and [A2,B2]. The object count comes from the first
            // mapping, and blank objects are not skipped in this mode.
            if (action.MultipleObjectsInColumn)
            {
                var firstRow = propertyValues.FirstOrDefault();
                int numberOfPropertiesInRow = firstRow.Value.Count;
                int elementIdx = 0;

                while (true)
                {
                    if (elementIdx >= numberOfPropertiesInRow)
                    {
                        return;
                    }

                    List<PropertyValue> properties = new List<PropertyValue>();
                    foreach (var propertyRow in propertyValues)
                    {
                        properties.Add(propertyRow.Value.ElementAt(elementIdx));
                    }

                    rowOrColumnProperties.Add(properties);

                    ++elementIdx;
                }
            }

            // Otherwise each data row is one object whose values sit at the same row index in
            // every mapping's list, so every list needs at least as many values as the table has
            // rows or ElementAt throws.
            int expectedRow = 0;
            foreach (DataRow row in data.Rows)
            {
                List<PropertyValue> objProperties = new List<PropertyValue>();

                foreach (var propertyForRow in propertyValues)
                {
                    objProperties.Add(propertyForRow.Value.ElementAt(expectedRow));
                }

                if (SkipObject(objProperties))
                {
                    // The index advances for skipped rows too, so later rows keep reading their
                    // own position.
                    expectedRow++;
                    continue;
                }

                rowOrColumnProperties.Add(objProperties);

                expectedRow++;
            }
        }

        private static bool SkipObject(List<PropertyValue> obj)
        {
            // An empty list has no non-null value, so it is skipped as well.
            var atLeastOneNonNullProperty = obj.Any(property => !property.TypedValue.IsNULL());

            return !atLeastOneNonNullProperty;
        }

        private static Dictionary<ObjVerEx, List<PropertyValue>> GetObjectsForUpdate(Excel2MFilesAction? action, IEnumerable<ObjVerEx>? targets, List<List<PropertyValue>> rowOrColumnProperties, Dictionary<string, List<string>>? statusFieldValues)
        {
            // Vertical actions pair each target with columns through the column match conditions.
            if (action.IsVertical)
            {
                // A row or column may match several targets, but each target keeps only the first
                // matching entry, because of GroupBy then First. A target found by more than one
                // search keeps its first pairing.
                return targets
                    .SelectMany(target => rowOrColumnProperties
                        .Select((obj, index) => (obj: obj, index: index, target: target))
                        .Where(x => action.ColumnMatchTargetConfig.Any(condition => condition.Matches(x.target, x.obj, x.index, statusFieldValues)))
                        .GroupBy(x => x.target)
                        .Select(g => g.First())
                        .ToDictionary(x => x.target, x => x.obj))
                    .GroupBy(x => x.Key).ToDictionary(g => g.Key, g => g.First().Value);
            }

            // Row-oriented matching uses the same grouping with the row match conditions; the
            // index handed to Matches is the position in rowOrColumnProperties.
            return targets
                .SelectMany(target => rowOrColumnProperties
                    .Select((obj, index) => (obj: obj, index: index, target: target))
                    .Where(x => action.RowMatchTargetConfig.Any(condition => condition.Matches(x.target, x.obj, x.index, statusFieldValues)))
                    .GroupBy(x => x.target)
                    .Select(g => g.First())
                    .ToDictionary(x => x.target, x => x.obj))
                .GroupBy(x => x.Key).ToDictionary(g => g.Key, g => g.First().Value);
        }

        private static List<ObjectForCreation> GetObjectsForCreation(Excel2MFilesAction? action, Dictionary<ObjVerEx, List<PropertyValue>>? updates, List<List<PropertyValue>>? rowOrColumnProperties)
        {
            var objectsForCreation = new List<ObjectForCreation>();

            // Creation needs the flag, an object type and a class; if any is missing, no objects
            // are created and a trace line names the missing part.
            bool createIfNotExists = action.CreateIfNotExists ?? false;
            if (!createIfNotExists)
            {
                return objectsForCreation;
            }

            if (action.ObjType == null)
            {
                _logger.Trace("No object type is defined for creating new objects in action [{ActionName}]", action.Name);
                return objectsForCreation;
            }

            if (action.NewObjectClass == null)
            {
                _logger.Trace("No class is defined for creating new objects in action [{ActionName}]", action.Name);
                return objectsForCreation;
            }

            foreach (List<PropertyValue> obj in rowOrColumnProperties)
            {
                // ContainsValue compares list references, which works because GetObjectsForUpdate
                // stores the same list instances; a different list with equal values would not be
                // found.
                bool updatesContainObj = updates.ContainsValue(obj);

                if (updatesContainObj)
                {
                    continue;
                }

                // The class property is added first, then the row's mapped values follow in
                // mapping order.
                PropertyValues propertyValues = new PropertyValuesClass();
                var classProperty = new PropertyValueClass
                {
                    PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass
                };

                // The class is a lookup value holding the ID of NewObjectClass.
                classProperty.TypedValue?.SetValue(MFDataType.MFDatatypeLookup, action.NewObjectClass.ID);

                propertyValues.Add(-1, classProperty);
                foreach (PropertyValue property in obj)
                {
                    propertyValues.Add(-1, property);
                }

                var objectForCreation = new ObjectForCreation(action.ObjType.ID, propertyValues, null, null, default);
                // The duplicate check returns the list to continue with, so whether this object is
                // added, merged or dropped is decided there.
                objectsForCreation = DuplicateDetection.CheckForDuplicatedItems(action, objectForCreation, objectsForCreation);
            }

            return objectsForCreation;
        }

        private static Dictionary<string, List<string>>? MapColumnStatusFieldValues(Excel2MFilesAction? action, DataTable? data)
        {
            // For every status field used in a column match condition, collects the text of that
            // field's cell in every data row, keyed by the field name.
            Dictionary<string, List<string>>? statusFieldsData = new Dictionary<string, List<string>>();
            if (action.ColumnMatchTargetConfig != null)
            {
                foreach (var fieldsByRowCondition in action.ColumnMatchTargetConfig)
                {
                    foreach (var statusFieldPropertyCondition in fieldsByRowCondition.ColumnStatusFieldPropertyCondition)
                    {
                        ColumnStatusFieldValues(action, data, statusFieldsData, statusFieldPropertyCondition);
                    }
                }
            }

            return statusFieldsData;
        }

        private static void ColumnStatusFieldValues(Excel2MFilesAction? action, DataTable? data, Dictionary<string, List<string>>? statusFieldsData, ColumnStatusFieldProperty statusFieldPropertyCondition)
        {
            // Version fields get no value list here.
            if (statusFieldPropertyCondition.Field == StatusFieldTypeExt.Version)
            {
                return;
            }

            var statusFieldData = new List<string>();

            // The field's column is turned into an offset from the range start, as for property
            // mappings.
            var propertyIdx = GetColumnIndex(action.StartColumn, statusFieldPropertyCondition.ExcelColumn);

            foreach (DataRow row in data.Rows)
            {
                // A DBNull cell becomes an empty string through ToString.
                statusFieldData.Add(row.ItemArray[propertyIdx].ToString());
            }

            // The first condition naming a field decides its list; later conditions with the same
            // field are ignored.
            if (!statusFieldsData.ContainsKey(statusFieldPropertyCondition.Field.ToString()))
            {
                statusFieldsData.Add(statusFieldPropertyCondition.Field.ToString(), statusFieldData);
            }

        }

        private static Dictionary<string, List<string>>? MapRowStatusFieldValues(Excel2MFilesAction? action, DataTable? data)
        {
            // Same collection for row match conditions, keyed by field name.
            Dictionary<string, List<string>>? statusFieldsData = new Dictionary<string, List<string>>();
            if (action.RowMatchTargetConfig != null)
            {
                foreach (var fieldsByRowCondition in action.RowMatchTargetConfig)
                {
                    foreach (var statusFieldPropertyCondition in fieldsByRowCondition.RowStatusFieldPropertyCondition)
                    {
                        RowStatusFieldValues(action, data, statusFieldsData, statusFieldPropertyCondition);
                    }
                }
            }

            return statusFieldsData;
        }

        private static void RowStatusFieldValues(Excel2MFilesAction? action, DataTable? data, Dictionary<string, List<string>>? statusFieldsData, RowStatusFieldProperty statusFieldPropertyCondition)
        {
            if (statusFieldPropertyCondition.Field == StatusFieldTypeExt.Version)
            {
                return;
            }

            List<string> statusFieldData = new List<string>();

            // The Excel row offset is used as an item index into each DataRow here, as it is for
            // row mappings.
            var propertyIdx = GetRowIndex(action.StartRow, statusFieldPropertyCondition.ExcelRow);

            foreach (DataRow row in data.Rows)
            {
                statusFieldData.Add(row.ItemArray[propertyIdx].ToString());
            }

            if (!statusFieldsData.ContainsKey(statusFieldPropertyCondition.Field.ToString()))
            {
                statusFieldsData.Add(statusFieldPropertyCondition.Field.ToString(), statusFieldData);
            }

        }

        private static Dictionary<MFIdentifier, List<PropertyValue>> MapValuesToProperties(ObjVerEx source, Excel2MFilesAction? action, DataTable data)
        {
            Dictionary<MFIdentifier, List<PropertyValue>> properties = new Dictionary<MFIdentifier, List<PropertyValue>>();

            if (action.IsVertical)
            {
                // Each mapping gets its own single-column writer, and its values are stored under
                // the mapped property, so two mappings for the same property make Dictionary.Add
                // throw.
                foreach (var propertyMapping in action.ExcelColumnMappingsConfig)
                {
                    // Column offset from the range start. Example: start B and column D give 1 and
                    // 3 from Aspose, so index 2.
                    int propertyIdx = GetColumnIndex(action.StartColumn, propertyMapping.ExcelColumn);
                    // Only the column index varies per mapping; the other settings come straight
                    // from the mapping, with empty text for a missing format or culture.
                    var writerConfig = new Excel2MFilesWriterConfiguration((new List<ColumnMapping>() {
                        new ColumnMapping(
                            new DataTableColumn(propertyIdx, null),
                            propertyMapping.Property,
                            TypeConverter.Convert(propertyMapping.ResultType),
                            -1,
                            propertyMapping.CreateIfNotExists,
                            propertyMapping.LookupDelimiter,
                            propertyMapping.ResultFormat ?? "",
                            propertyMapping.ValueCulture ?? "",
                            TypeConverter.Convert(propertyMapping.MapValueListLookupBy),
                            TypeConverter.Convert(propertyMapping.MapObjectLookupBy),
                            propertyMapping.ResultObjectType ?? (MFIdentifier)(-1),
                            propertyMapping.ResultObjectClass ?? (MFIdentifier)(-1),
                            propertyMapping.ResultObjectProperty ?? (MFIdentifier)(-1),
                            propertyMapping.SearchTimeout
                        )

                    }));

                    var writer = new Excel2MFilesWriter(source.Vault, writerConfig);
                    List<PropertyValue> values = writer.WriteData(data)?.ToList();
                    values = values ?? new List<PropertyValue>();

                    properties.Add(propertyMapping.Property, values);
                }

                return properties;
            }

            MapHorizontalValuesToProperties(source, action, data, properties);
            return properties;
        }

        private static void MapHorizontalValuesToProperties(ObjVerEx source, Excel2MFilesAction? action, DataTable? data, Dictionary<MFIdentifier, List<PropertyValue>> properties)
        {
            // The three horizontal cases are exclusive: range with several objects in one column,
            // no range, and range with one object.
            if (!action.IsVertical && action.GetDataFromRange && action.MultipleObjectsInColumn)
            {
                MapMultipleHorizontalValuesToProperties(source, action, data, properties);
            }

            if (!action.IsVertical && !action.GetDataFromRange)
            {
                // Without a range the column-based writer is used, with the row offset as its
                // column index.
                foreach (var propertyMapping in action.ExcelRowMappingsConfig)
                {
                    int propertyIdx = GetRowIndex(action.StartRow, propertyMapping.ExcelRow);
                    var writerConfig = new Excel2MFilesWriterConfiguration((new List<ColumnMapping>() {
                        new ColumnMapping(
                            new DataTableColumn(propertyIdx, null),
                            propertyMapping.Property,
                            TypeConverter.Convert(propertyMapping.ResultType),
                            -1,
                            propertyMapping.CreateIfNotExists,
                            propertyMapping.LookupDelimiter,
                            propertyMapping.ResultFormat ?? "",
                            propertyMapping.ValueCulture ?? "",
                            TypeConverter.Convert(propertyMapping.MapValueListLookupBy),
                            TypeConverter.Convert(propertyMapping.MapObjectLookupBy),
                            propertyMapping.ResultObjectType ?? (MFIdentifier)(-1),
                            propertyMapping.ResultObjectClass ?? (MFIdentifier)(-1),
                            propertyMapping.ResultObjectProperty ?? (MFIdentifier)(-1),
                            propertyMapping.SearchTimeout
                        )

                    }));

                    var writer = new Excel2MFilesWriter(source.Vault, writerConfig);
                    List<PropertyValue> values = writer.WriteData(data)?.ToList();
                    values = values ?? new List<PropertyValue>();

                    properties.Add(propertyMapping.Property, values);
                }
            }

            bool mapSingleHorizontalRange = !action.IsVertical && action.GetDataFromRange && !action.MultipleObjectsInColumn;
            if (!mapSingleHorizontalRange)
            {
                return;
            }

            // Single-object range: each mapped row is read through the horizontal writer, which
            // takes a DataTableRow instead of a column.
            foreach (var propertyMapping in action.ExcelRowMappingsConfig)
            {
                int propertyIdx = GetRowIndex(action.StartRow, propertyMapping.ExcelRow);
                var writerConfig = new Excel2MFilesHorizontalWriterConfiguration((new List<RowMapping>() {
                    new RowMapping(
                        new DataTableRow(propertyIdx, null),
                        propertyMapping.Property,
                        TypeConverter.Convert(propertyMapping.ResultType),
                        -1,
                        propertyMapping.CreateIfNotExists,
                        propertyMapping.LookupDelimiter,
                        propertyMapping.ResultFormat ?? "",
                        propertyMapping.ValueCulture ?? "",
                        TypeConverter.Convert(propertyMapping.MapValueListLookupBy),
                        TypeConverter.Convert(propertyMapping.MapObjectLookupBy),
                        propertyMapping.ResultObjectType ?? (MFIdentifier)(-1),
                        propertyMapping.ResultObjectClass ?? (MFIdentifier)(-1),
                        propertyMapping.ResultObjectProperty ?? (MFIdentifier)(-1),
                        propertyMapping.SearchTimeout
                    )

                }));

                var writer = new Excel2MFilesHorizontalWriter(source.Vault, writerConfig);
                List<PropertyValue> values = writer.WriteData(data)?.ToList();
                values = values ?? new List<PropertyValue>();

                properties.Add(propertyMapping.Property, values);
            }
        }

        /// <summary>
        /// Used for horizontal ranges holding several objects, where each object spans
        /// RowsForOneObject rows of the mapping.
        /// </summary>
        private static void MapMultipleHorizontalValuesToProperties(ObjVerEx source, Excel2MFilesAction? action, DataTable? data, Dictionary<MFIdentifier, List<PropertyValue>> properties)
        {
            // The empty rows are removed from data itself, so they are also gone from the table
            // that Excel2MFilesRange later passes to GetRowOrColumnProperties and the status field
            // mapping.
            RemoveEmptyRowsFromHorizontalDataTable(action, data);

            // The division is done in double so it is not truncated. Example: 7 columns and 3 rows
            // per object give 7 / 3 = 2.33, rounded up to 3 objects.
            double propertiesCount = data.Columns.Count;
            int rowsPerObject = action.RowsForOneObject;
            double objCnt = propertiesCount / rowsPerObject;
            double numberOfObjects = Math.Ceiling(objCnt);

            foreach (var propertyMapping in action.ExcelRowMappingsConfig)
            {
                List<PropertyValue> values = new List<PropertyValue>();

                for (int auxIdx = 0; auxIdx < numberOfObjects; ++auxIdx)
                {
                    // Object k reads the mapped row shifted by k blocks. Example: StartRow 2,
                    // ExcelRow 3 and 3 rows per object give indices 1, 4 and 7 for objects 0, 1
                    // and 2.
                    int propertyIdx = GetRowIndex(action.StartRow, propertyMapping.ExcelRow + auxIdx * rowsPerObject);

                    var writerConfig = new Excel2MFilesHorizontalWriterConfiguration((new List<RowMapping>() {
                    new RowMapping(
                        new DataTableRow(
                            propertyIdx,
                            null),
                        propertyMapping.Property,
                        TypeConverter.Convert(propertyMapping.ResultType),
                        -1,
                        propertyMapping.CreateIfNotExists,
                        propertyMapping.LookupDelimiter,
                        propertyMapping.ResultFormat ?? "",
                        propertyMapping.ValueCulture ?? "",
                        TypeConverter.Convert(propertyMapping.MapValueListLookupBy),
                        TypeConverter.Convert(propertyMapping.MapObjectLookupBy),
                        propertyMapping.ResultObjectType ?? (MFIdentifier)(-1),
                        propertyMapping.ResultObjectClass ?? (MFIdentifier)(-1),
                        propertyMapping.ResultObjectProperty ?? (MFIdentifier)(-1),
                        propertyMapping.SearchTimeout
                    ) }));


                    var writer = new Excel2MFilesHorizontalWriter(source.Vault, writerConfig);
                    List<PropertyValue> writtenValues = writer.WriteData(data)?.ToList();
                    writtenValues = writtenValues ?? new List<PropertyValue>();

                    // The values of all objects are appended into one list per property in object
                    // order, which GetRowOrColumnProperties later splits by position.
                    values.AddRange(writtenValues);
                }

                properties.Add(propertyMapping.Property, values);
            }
        }

        private static void RemoveEmptyRowsFromHorizontalDataTable(Excel2MFilesAction? action, DataTable data)
        {
            bool hasColNamesInFirstRow = action.ColumnNamesInFirstRow;
            if (hasColNamesInFirstRow)
            {
                // The header row is dropped here because the reader was told there is none in this
                // mode.
                data.Rows.RemoveAt(0);
            }

            // Rows are collected first and removed after the loop, since changing DataTable.Rows
            // while enumerating it throws.
            List<DataRow> rowsToRemove = new List<DataRow>();

            foreach (DataRow row in data.Rows)
            {
                bool rowContainsValue = false;

                foreach (object curItem in row.ItemArray)
                {
                    // A DBNull cell prints as an empty string, so it counts as empty just like
                    // whitespace.
                    if (curItem != null && !string.IsNullOrWhiteSpace(curItem.ToString()))
                    {
                        rowContainsValue = true;
                        break;
                    }
                }

                if (!rowContainsValue)
                {
                    rowsToRemove.Add(row);
                }
            }
            foreach (DataRow row in rowsToRemove)
            {
                data.Rows.Remove(row);
            }
        }

        private static List<PropertyValue> Excel2MFilesProperties(ObjVerEx source, ObjectFile? file, Excel2MFilesAction? action)
        {
            if (action == null || source == null || file == null)
                return new List<PropertyValue>();

            var reader = new ExcelMFilesReader(source);
            // The lookup type decides which cells are read; an unknown type throws.
            var data = GetData(file, action, reader);

            // Range lookups are folded into one text: the first cell of every row followed by the
            // delimiter. Example: rows 'a' and 'b' with the default ';' give 'a;b;'.
            if (action.LookupType == ExcelLookupType.HorizontalRange || action.LookupType == ExcelLookupType.VerticalRange)
            {
                StringBuilder filenamesBuilder = new StringBuilder();

                foreach (DataRow dataRow in data.Rows)
                {
                    filenamesBuilder.Append(dataRow[0].ToString() + (action.Delimiter ?? ";"));
                }

                // An empty copy with a text first column takes the joined text (the read column may be numeric).
                data = data.Clone();
                data.Columns[0].DataType = typeof(string);
                // The joined text becomes the only row of the cloned table.
                data.Rows.Add(filenamesBuilder);
            }

            // One Text mapping from column 0 to the action property, with the same delimiter as
            // the joining above and a fixed search timeout of 60.
            var writerConfig = new Excel2MFilesWriterConfiguration((new List<ColumnMapping>() {
                new ColumnMapping(
                    new DataTableColumn(0, null),
                    action.Property,
                    Fenleno.ExcelIntegration.Core.Common.MFilesPropertyType.Text,
                    action.ObjectClass?.ID ?? -1,
                    action.CreateIfNotExists.GetValueOrDefault(),
                    action.Delimiter ?? ";",
                    "",  // ResultFormat,
                    "", // ValueCulture,
                    default(Fenleno.ExcelIntegration.Core.Common.ValueListLookupResultType),
                    default(Fenleno.ExcelIntegration.Core.Common.ObjectLookupResultTypeExt),
                    null, //resultObjectType
                    null, //resultObjectClass
                    null, //resultObjectProperty
                    60 //searchTimeout
                )

            }));

            var writer = new Excel2MFilesWriter(source.Vault, writerConfig);
            var values = writer.WriteData(data);
            var oneCellValList = values == null ? null : values.ToList();

            if (oneCellValList == null)
                oneCellValList = new List<PropertyValue>();

            return oneCellValList;
        }

        private static DataTable GetData(ObjectFile? file, Excel2MFilesAction action, ExcelMFilesReader reader)
        {
            switch (action.LookupType)
            {
                case ExcelLookupType.Cell:
                    // A single cell is read as a one-by-one range with error values skipped.
                    return reader.ReadCellsRange(file.GetNameForFileSystem(), action.Sheet, action.Row, action.Column, action.Row, action.Column, false, true, false, true, action.Range);
                case ExcelLookupType.HorizontalRange:
                    // A horizontal range without a last column runs to XFD, the last column of an
                    // Excel worksheet.
                    return reader.ReadCellsRange(file.GetNameForFileSystem(), action.Sheet, action.StartRow, action.StartColumn, action.StartRow, action.LastColumn ?? "XFD", false, false, false, false, action.Range);
                case ExcelLookupType.VerticalRange:
                    // A last row of 0 means up to row 1048576, the last row of an Excel worksheet;
                    // the range stays in the start column.
                    return reader.ReadCellsRange(file.GetNameForFileSystem(), action.Sheet, action.StartRow, action.StartColumn, action.LastRow == 0 ? 1048576 : action.LastRow, action.StartColumn, false, false, false, true, action.Range);
                default:
                    throw new ExcelActionException($"Invalid excel lookup type '{action.LookupType}'.");
            }
        }

        /// <summary>
        /// Updates the row index since 'Excel Rows' start by index 1 and M-Files Rows start by Index 0.
        /// </summary>
        /// <param name="startRow">Excel Action Start Row.</param>
        /// <param name="currentRow">Excel Current Property Row.</param>
        /// <returns>M-Files Property's row index.</returns>
        private static int GetRowIndex(int startRow, int currentRow)
        {
            // Example: StartRow 5 and row 7 give 2; a row above the start gives a negative index.
            return currentRow - startRow;
        }

        /// <summary>
        /// Takes Aspose column names such as 'A' or 'AB', converts both to zero-based indices and
        /// subtracts them.
        /// </summary>
        private static int GetColumnIndex(string startColumn, string currentColumn)
        {
            int startIndex = CellsHelper.ColumnNameToIndex(startColumn);
            int currentIndex = CellsHelper.ColumnNameToIndex(currentColumn);

            return currentIndex - startIndex;
        }
        #endregion

        #region Common
        /// <summary>
        /// Reports success or failure instead of throwing unless the behaviour is Stop; in both
        /// non-throwing paths propertyValue is the value meant for the rule's error property.
        /// </summary>
        private static bool TryUpdateDatabaseFromExcel(ObjVerEx source, ObjectFile file, ArrayItem<Excel2DatabaseAction> ruleAction, string ruleName, ErrorHandlingBehaviour errorHandlingBehavior, MFIdentifier errorProperty, out PropertyValue propertyValue)
        {
            try
            {
                if (ruleAction == null)
                    throw new ArgumentNullException(nameof(ruleAction));

                UpdateDatabaseFromExcel(source, file, ruleAction.Item, ruleAction.Index, ruleName);

                // Reached only after a successful write, so a previous error text is cleared.
                propertyValue = IntegrationsErrors.ClearErrorProperty(source, errorProperty);

                return true;
            }
            catch (Exception ex)
            {
                // Stop rethrows the ExcelActionException raised in UpdateDatabaseFromExcel, which
                // then leaves ExecuteDatabaseActions and the rule.
                if (errorHandlingBehavior == ErrorHandlingBehaviour.Stop)
                    throw;

                _logger.Warn(ex, "Error executing rule {Rule} action [{Action}] on object {Obj}, version {ObjVer}", ruleName, ruleAction?.Item?.Name, source?.TryGetObjIDString(), source?.TryGetObjVerString());

                // The error property value is built from the exception and returned to the caller
                // alongside false.
                propertyValue = IntegrationsErrors.CreateErrorProperty(source, errorProperty, ex);
            }

            return false;
        }


        /// <summary>
        /// Reads the configured range and writes it to the database; unlike the M-Files path this
        /// writes immediately and produces no vault changes.
        /// </summary>
        private static void UpdateDatabaseFromExcel(ObjVerEx source, ObjectFile file, Excel2DatabaseAction action, int actionIdx, string rule)
        {
            try
            {
                // A missing action, source or file returns without error, so the caller treats it
                // as success.
                if (action == null || source == null || file == null)
                {
                    return;
                }

                _logger.Trace("Rule action [{RuleAction}] reading data from excel file {FileTitle}", action.Name, file.Title);

                var reader = new ExcelMFilesReader(source);
                // Header row, error skipping, mixed types and orientation all come from the
                // action.
                DataTable data = reader.ReadCellsRange(file.GetNameForFileSystem(), action.Sheet, action.FirstRow, action.FirstColumn, action.LastRow, action.LastColumn, action.ColumnNamesInFirstRow, action.SkipErrorValues, action.MixedValueTypesInColumn, action.IsVertical, action.Range);

                if (data == null)
                {
                    _logger.Trace("Rule action [{RuleAction}] found no data in excel file {FileTitle}", action.Name, file.Title);
                    return;
                }

                // The table name may contain placeholders, which are filled from the source
                // object.
                string filledTableExpression = source.ExpandPlaceholderText(action.DatabaseTable, true, false);
                // Database type, connection text and the expanded table name form the base
                // configuration, together with the action's column mappings.
                var config = new Excel2SqlWriterConfiguration(
                    (global::Fenleno.Common.Sql.Database)action.ConnectionString.DatabaseType,
                    action.ConnectionString?.GetValue(),
                    filledTableExpression,
                    action.Mappings?.ToList()
                );

                config.ErrorHandlingBehavior = action.ErrorHandlingBehavior;
                // SkipErrorValues both skips error cells when reading and ignores conversion
                // failures when writing; otherwise a bad value throws.
                config.DataConversionErrorBehavior = action.SkipErrorValues ? DataConversionErrorBehavior.Ignore : DataConversionErrorBehavior.Throw;
                // The annotation text is expanded from the source object in the same way as the
                // table name.
                config.Annotation = source.ExpandPlaceholderText(action.DataAnnotationExpression, true, false);
                config.WriteMode = action.WriteMode;

                _logger.Trace("Rule action [{RuleAction}] writing data to table {DatabaseTable} in database {DatabaseType}", action.Name, filledTableExpression, action.ConnectionString?.DatabaseType);

                var writer = new Excel2SqlWriter(config);
                // The writer's counts are summed for the log; a null result counts as 0 rows.
                long totalRows = writer.WriteData(data, action.DatabaseSchema)?.Sum() ?? 0;

                _logger.Info("Rule action [{RuleAction}] modified {TotalRows} rows in database", action.Name, totalRows);
            }
            catch (Exception ex)
            {
                // Wraps every failure with rule and action names; TryUpdateDatabaseFromExcel then
                // decides whether it propagates.
                throw new ExcelActionException("Error executing rule '" + rule + "' action [" + action.Name + "]. ", ex);
            }
        }

        #endregion

    }
}
