/*
 * Copies a source object's mapped property values and files onto matching objects in this action's
 * vault, or creates one object when none match and creation is enabled. Execute checks its inputs,
 * resolves the configuration against both vaults and hands the objects returned by Find to Upsert.
 * Upsert either creates a single object or passes every match to GetUpdatedAndExceptions. That
 * method collects only the changed property values and the reconciled files for each target, then
 * writes both in one call. Failures for each target are collected rather than thrown, and Execute
 * raises them together after every target has been tried.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Actions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Actions
{
    public class UpdateObjectAction : VaultToVaultActionBase<UpdateObjectActionConfiguration>
    {
        /// <summary>
        /// The rule's UpdateObjectAction is passed with a null-conditional, so a null rule does not
        /// throw here; Execute throws when Configuration is null.
        /// </summary>
        public UpdateObjectAction(Vault vault, VaultToVaultSyncRule rule) : base(vault, rule, rule?.UpdateObjectAction)
        {
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        public override void Execute(ObjVerEx source, VaultToVaultSyncRule rule)
        {
            if (Configuration == null)
            {
                throw new ArgumentNullException(nameof(Configuration), "Action not configured.");
            }

            if (source == null)
            {
                throw new ArgumentNullException(nameof(source), "Source object not set.");
            }

            // Resolves the configuration against the source object's vault and this action's vault
            // before Find or any mapping uses it.
            Configuration.Resolve(source.Vault, this.Vault);

            // A null result from Find is treated as no matches, so the count below is 0 and Upsert
            // takes the create-or-skip branch.
            var updateObjects = Find(source)
                ?? new List<ObjVerEx>();

            _logger.Trace("Found {TargetObjectsCnt} objects for update in vault {TargetVault}.", updateObjects.Count, Vault?.Name);
            var readUpdateResult = Upsert(source, updateObjects, rule);
            
            // Only updates are logged here; a created object shows up in Created, which this
            // method does not report.
            if (readUpdateResult.Updated > 0)
            {
                _logger.Info("Updated total {TargetObjectsCnt} objects in vault {TargetVault}.", readUpdateResult.Updated, Vault?.Name);
            }

            // Errors are raised only after all targets have been attempted, so one failing target
            // does not stop the others, and updates that already succeeded are not undone here.
            if (readUpdateResult.Errors != null && readUpdateResult.Errors.Any())
            {
                throw new AggregateException("There were errors updating objects in target vault " + Vault?.Name + ".", readUpdateResult.Errors);
            }
        }
        
        private ReadUpdateResult Upsert(ObjVerEx source, IEnumerable<ObjVerEx> forUpdate, VaultToVaultSyncRule rule)
        {
            var result = new ReadUpdateResult();

            var objects = forUpdate?.ToList() ?? new List<ObjVerEx>();
            
            // Cases: no matches and CreateIfDoesNotExist false or null returns an empty result; no
            // matches and true creates one object; one or more matches updates them and never
            // creates.
            if (!objects.Any() && Configuration?.CreateIfDoesNotExist != true)
            {
                return result;
            }

            if (Configuration?.CreateIfDoesNotExist == true && objects.Count == 0)
            {
                // The created object is not used further; on failure its error is the only entry
                // in the result, so Execute throws.
                if (!TryCreateObject(source, rule, out var created, out var error))
                {
                    result.Errors.Add(error);
                    return result;
                }

                result.Created += 1;
                return result;
            }

            return GetUpdatedAndExceptions(source, rule, objects);
        }

        private ReadUpdateResult GetUpdatedAndExceptions(ObjVerEx source, VaultToVaultSyncRule rule, List<ObjVerEx> objects)
        {
            var result = new ReadUpdateResult();

            foreach (var target in objects)
            {
                if (target == null) continue;

                // The message is built once so whichever step fails below is wrapped as its inner
                // exception with the target's identity.
                string error = $"Error updating object {target.TryGetObjVerString()} in vault {Vault?.Name}.";

                // Property values are computed before files, and a failure in either skips this
                // target without touching it.
                if (!TryGetPropertyValuesForUpdate(source, target, rule.PropertyErrorHandlingBehaviour, out var propertyValues, out var propertyError))
                {
                    result.Errors.Add(new Exception(error, propertyError));
                    continue;
                }

                if (!TryGetNewObjectFiles(source, target, out var files, out var filesError))
                {
                    result.Errors.Add(new Exception(error, filesError));
                    continue;
                }

                if ((propertyValues == null || propertyValues.Count <= 0) && files == null)
                {
                    continue;
                }

                if (!TryUpdateFilesAndProperties(target, files, propertyValues, out var updateError))
                {
                    result.Errors.Add(new Exception(error, updateError));
                    continue;
                }

                result.Updated++;
            }

            return result;
        }

        private bool TryUpdateFilesAndProperties(ObjVerEx target, SourceObjectFiles updatedFiles, PropertyValues updatedProperties, out Exception error)
        {
            error = null;

            try
            {
                // Files and properties go to the target in a single call, so a failure here leaves
                // both unapplied as far as this method sees.
                target.ReplaceFilesAndUpdateProperties(updatedFiles, updatedProperties);
                _logger.Info("Updated object {TargetObject} in vault {TargetVault}.", target.TryGetObjIDString(), Vault?.Name);
                return true;
            }
            catch(Exception ex)
            {
                error = ex;
                _logger.Warn(ex, "Error updating object {TargetObject} in vault {TargetVault}.", target != null ? target.TryGetObjIDString() : null, Vault?.Name);
                return false;
            }
        }

        private bool TryGetNewObjectFiles(ObjVerEx source, ObjVerEx target, out SourceObjectFiles files, out Exception error)
        {
            try
            {
                if (source == null)
                {
                    throw new ArgumentNullException(nameof(source), "Source object not set.");
                }

                if (target == null)
                {
                    throw new ArgumentNullException(nameof(target), "Target object not set.");
                }

                // A null file list from the helper becomes an empty collection, so the
                // reconciliation below always gets a collection.
                var sourceFiles = MFFileHelper.ObjectFilesToSourceFiles(source.Vault, source) ?? new SourceObjectFilesClass();
                // The configured file update behavior, converted to the common enum, decides how
                // the source files are reconciled with the target's files.
                target.TryUpdateObjectFiles(sourceFiles, Configuration.FileUpdateBehavior.ToCommon(), out var updatedFiles);
                files = new SourceObjectFilesClass();

                foreach (SourceObjectFile updatedFile in updatedFiles)
                    files.Add(-1, updatedFile);

                error = null;

                return true;
            }
            catch (Exception ex)
            {
                files = null;
                error = ex; 
                return false;
            }
        }

        /// <summary>
        /// Any exception from mapping is moved into the out parameter, so the caller can record it
        /// and go on to the next target.
        /// </summary>
        private bool TryGetPropertyValuesForUpdate(ObjVerEx source, ObjVerEx target, ErrorHandlingBehaviour propertyErrorHandlingBehaviour, out PropertyValues propertyValues, out Exception error)
        {
            try
            {
                propertyValues = GetPropertyValuesForUpdate(source, target, propertyErrorHandlingBehaviour);
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                propertyValues = null;
                error = ex;
                return false;
            }
        }

        private PropertyValues GetPropertyValuesForUpdate(ObjVerEx source, ObjVerEx target, ErrorHandlingBehaviour propertyErrorHandlingBehaviour)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source), "Source object not set.");
            }

            if (target == null)
            {
                throw new ArgumentNullException(nameof(target), "Target object not set.");
            }

            return GetProperties(source, target, propertyErrorHandlingBehaviour);
        }

        private PropertyValues GetProperties(ObjVerEx source, ObjVerEx target, ErrorHandlingBehaviour propertyErrorHandlingBehaviour)
        {
            var propertyDictionary = new Dictionary<int, PropertyValue>();

            // A null configuration or mapping list gives no mappings, and the result is an empty
            // PropertyValues. Null entries are skipped. A missing or unresolvable target property
            // throws instead, which drops every property for this target.
            foreach (var mapping in Configuration?.PropertyMappings ?? new List<PropertyMapping>())
            {
                if (mapping == null)
                {
                    continue;
                }

                if (mapping.Target == null)
                {
                    throw new Exception("Mapping target not set.");
                }

                var targetProp = mapping.Target.ResolveProperty(Vault);
                if (targetProp == null)
                {
                    throw new Exception("Invalid mapping target.");
                }

                // The target's current value is read by the resolved property ID so it can be
                // compared with the mapped value.
                var targetPropValue = target.GetProperty((MFIdentifier)targetProp.ID);
                // The cast to dynamic lets the MapProperty overload be chosen at run time from the
                // actual type of the source value.
                PropertyValue updatedValue = MapProperty(
                    source, 
                    (dynamic)GetSourceValue(source, mapping), 
                    mapping, 
                    propertyErrorHandlingBehaviour, 
                    SearchTimeout);

                // Both values being empty counts as unchanged.
                if ((targetPropValue?.Value == null) && (updatedValue?.TypedValue == null))
                {
                    _logger.Trace("Value of property {TargetProp} on target object {TargetObj} hasn't changed from version {TargetObjVer}.", targetProp.ID, target.TryGetObjIDString(), target.TryGetObjVerString());
                    continue;
                }

                // Both values set and Compare returning 0 also counts as unchanged. Any other case
                // is written: for example, an empty target value with a mapped value of "A", or a
                // set target value with a null mapped value.
                if (targetPropValue?.Value != null && updatedValue?.TypedValue != null && updatedValue.TypedValue.Compare(targetPropValue.Value) == 0)
                {
                    _logger.Trace("Value of property {TargetProp} on target object {TargetObj} hasn't changed from version {TargetObjVer}.", targetProp.ID, target.TryGetObjIDString(), target.TryGetObjVerString());
                    continue;
                }

                // The value is set on the target wrapper and is also recorded below for the write
                // in TryUpdateFilesAndProperties.
                target.SetProperty(updatedValue);
                _logger.Trace("Value of property {TargetProp} on target object {TargetObj} has changed from version {TargetObjVer}.", targetProp.ID, target.TryGetObjIDString(), target.TryGetObjVerString());
                // Keying by property ID means that if two mappings hit the same target property,
                // the later mapping's value wins.
                propertyDictionary[targetProp.ID] = updatedValue;
            }

            // Only the changed values are copied out. When nothing changed, the collection is
            // empty, and the caller counts that as no property changes.
            var values = new PropertyValuesClass();
            foreach (var kvp in propertyDictionary)
            {
                values.Add(-1, kvp.Value);
            }

            return values;
        }
    }
}
