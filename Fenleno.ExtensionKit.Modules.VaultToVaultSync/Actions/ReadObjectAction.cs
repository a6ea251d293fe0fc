/*
 * Pulls property values and files from a matching object in another vault onto the object being
 * processed. Execute resolves the configuration against both vaults, takes the first object Find
 * returns and passes it to GetUpdatedAndExceptions. That method builds the changed property
 * values, then the replacement files, and writes both to the source in one call only when either
 * has something to apply. Each stage reports failure through an out exception instead of throwing,
 * so failures are gathered into a result that Execute raises as an AggregateException. When no
 * matching object is found, nothing is read and no exception follows.
 */
using MFilesAPI;
using MFiles.VAF.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Exceptions;
using Fenleno.ExtensionKit.Common;
using NLog;
using MFiles.VAF.Configuration;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Actions;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Actions
{
    /// <summary>
    /// Update this object with values read from an object in another vault
    /// </summary>
    public class ReadObjectAction : VaultToVaultActionBase<ReadObjectActionConfiguration>
    {
        #region Fields
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Constructors
        /// <summary>
        /// A null rule yields a null configuration argument here rather than a
        /// NullReferenceException; the Configuration check in Execute then rejects the call.
        /// </summary>
        public ReadObjectAction(Vault vault, VaultToVaultSyncRule rule)
            : base(vault, rule, rule?.ReadObjectAction)
        {
        }

        #endregion

        #region Methods
        /// <summary>
        /// Both guards throw before any vault work. Errors from reading or writing are collected
        /// first and thrown only after a successful update has been logged.
        /// </summary>
        public override void Execute(
            ObjVerEx source, VaultToVaultSyncRule rule)
        {
            if (Configuration == null)
                throw new ArgumentNullException("Configuration", "Action not configured.");

            if (source == null)
                throw new ArgumentNullException("source", "Source object not set.");

            // Runs before Find and before the property mappings are read, resolving the
            // configuration against the source vault and this action's Vault.
            Configuration.ResolveReadActionConfiguration(source.Vault, Vault);

            // Only the first match is used. Any further matches are ignored, and an empty result
            // leaves currentTarget null.
            ObjVerEx currentTarget =
                Find(source).FirstOrDefault();

            _logger.Trace(
                "Found {TargetObject} object to read from in vault {TargetVault}.",
                currentTarget?.TryGetObjIDString(), Vault?.Name);

            // A missing match stays null, so ReadAndUpdate's null branch skips the read.
            ReadUpdateResult result = ReadAndUpdate(source, currentTarget, rule);
            // Updated is 0 or 1 here, since only one target object is processed.
            if (result.Updated > 0)
                _logger.Info(
                    "Updated source object {SourceObject} objects with values from target object {TargetObject} in vault {TargetVault}.",
                    source.TryGetObjIDString(), currentTarget.TryGetObjIDString(),Vault?.Name);

            // Errors is null when no target was found, which is why it is null-checked before Any.
            if (result.Errors != null && result.Errors.Any())
                throw new AggregateException(
                    "There were errors updating source object with values from target in vault "
                    + Vault?.Name + ".", result.Errors);
        }

        /// <summary>
        /// Without a target it returns a zeroed result with null Errors. Otherwise it returns the
        /// result of GetUpdatedAndExceptions, whose Errors list is always non-null.
        /// </summary>
        private ReadUpdateResult ReadAndUpdate(
            ObjVerEx source, ObjVerEx target, VaultToVaultSyncRule rule)
        {
            ReadUpdateResult result = new ReadUpdateResult();

            if (target == null)
            {
                result.Created = 0;
                result.Errors = null;
                result.Updated = 0;

                return result;
            }
            else
            {
                return GetUpdatedAndExceptions(source, rule, target);
            }
        }

        /// <summary>
        /// Runs three stages in order (properties, files, write) and stops at the first failure,
        /// recording one wrapped exception. Errors therefore holds at most one entry, and Updated
        /// ends as 0 or 1.
        /// </summary>
        private ReadUpdateResult GetUpdatedAndExceptions(
            ObjVerEx source, VaultToVaultSyncRule rule, ObjVerEx target)
        {
            ReadUpdateResult result = new ReadUpdateResult();
            result.Created = 0;
            result.Updated = 0;
            result.Errors = new List<Exception>();

            if (target == null)
                return result;

            // Every recorded error is wrapped with this message, naming both object versions, and
            // keeps the stage's exception as its inner exception.
            string errorMessage =
                "Error reading target object "
                    + target.TryGetObjVerString()
                    + " from vault " + Vault?.Name
                    + " and updating source object "
                    + source.TryGetObjVerString()
                    + ".";

            PropertyValues propertyValues;
            Exception propertyValuesError;
            // A property failure returns before the target's files are read at all.
            if (!TryGetPropertyValuesForUpdate(
                source, target,
                rule.PropertyErrorHandlingBehaviour,
               out propertyValues, out propertyValuesError))
            {
                result.Errors.Add(
                    new Exception(errorMessage, propertyValuesError));

                return result;
            }

            SourceObjectFiles updatedFiles;
            Exception filesError;
            if (!TryGetTargetObjectFiles(source, target, out updatedFiles, out filesError))
            {
                result.Errors.Add(
                    new Exception(errorMessage, filesError));

                return result;
            }

            // A write happens when at least one property differs or the file update behaviour
            // reported a change to the files.
            if (propertyValues != null && propertyValues.Count > 0
                || updatedFiles != null)
            {
                Exception updateError;
                if (TryUpdateFilesAndProperties(source, target, updatedFiles, propertyValues, out updateError))
                {
                    result.Updated += 1; ;
                }
                else
                {
                    result.Errors
                            .Add(new Exception(errorMessage, updateError));
                }
            }

            return result;
        }

        /// <summary>
        /// updatedFiles is null when the file behaviour reported no change, and it is passed
        /// through as is. Any exception is logged as a warning and handed back through error
        /// instead of propagating.
        /// </summary>
        private bool TryUpdateFilesAndProperties(ObjVerEx source, ObjVerEx target, SourceObjectFiles updatedFiles, PropertyValues updatedProperties, out Exception error)
        {
            error = null;

            try
            {
                source.ReplaceFilesAndUpdateProperties(updatedFiles, updatedProperties);
                _logger.Info(
                    "Updated object {SourceObject} with values from target object {TargetObject} in vault {TargetVault}.",
                    source.TryGetObjIDString(), target.TryGetObjIDString(), Vault?.Name);
                return true;
            }
            catch (Exception ex)
            {
                error = ex;

                _logger.Warn(ex,
                    "Error updating object {SourceObject} with values from target object {TargetObject} in vault {TargetVault}.",
                    source?.TryGetObjIDString(), target?.TryGetObjIDString(), Vault?.Name);

            }
            return false;
        }

        /// <summary>
        /// Both guards throw inside the try, so a missing object comes back as an error with files
        /// set to null.
        /// </summary>
        private bool TryGetTargetObjectFiles(ObjVerEx source, ObjVerEx target, out SourceObjectFiles files, out Exception error)
        {
            try
            {
                if (source == null)
                    throw new ArgumentNullException("source", "Source object not set.");

                if (target == null)
                    throw new ArgumentNullException("target", "Target object not set.");

                // The target's files are converted using this action's Vault. A null conversion
                // becomes an empty collection, so TryUpdateObjectFiles always receives a
                // collection.
                SourceObjectFiles sourceObjectFiles =
                    MFiles.VAF.Common.MFFileHelper.ObjectFilesToSourceFiles(Vault, target)
                    ?? new SourceObjectFiles();

                List<SourceObjectFile> updatedFiles;
                // The configured FileUpdateBehavior decides which target files replace the source
                // files. The files it reports back are passed on only when it reports a change.
                files = source.TryUpdateObjectFiles(sourceObjectFiles, Configuration.FileUpdateBehavior.ToCommon(), out updatedFiles)
                    ? new SourceObjectFiles() : null;
                // When no change was reported, files is null and the null-conditional skips each
                // Add, so files stays null. Index -1 appends to the end of the collection.
                foreach (SourceObjectFile updatedFile in updatedFiles)
                {
                    files?.Add(-1, updatedFile);
                }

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
        /// Turns any exception from building the values into a false return, with propertyValues
        /// null and the exception in error.
        /// </summary>
        private bool TryGetPropertyValuesForUpdate(
          ObjVerEx source, ObjVerEx target,
            ErrorHandlingBehaviour propertyErrorHandlingBehaviour,
          out PropertyValues propertyValues, out Exception error)
        {
            bool result;

            try
            {
                propertyValues =
                    GetPropertyValuesForUpdate(source, target, propertyErrorHandlingBehaviour);

                error = null;
                result = true;
            }
            catch (Exception ex)
            {
                propertyValues = null;
                error = ex;
                result = false;
            }

            return result;
        }
        private PropertyValues GetPropertyValuesForUpdate(
            ObjVerEx source, ObjVerEx target,
            ErrorHandlingBehaviour propertyErrorHandlingBehaviour)
        {

            if (source == null)
                throw new ArgumentNullException("source", "Source object not set.");

            if (target == null)
                throw new ArgumentNullException("target", "Target object not set.");

            return GetProperties(source, target, propertyErrorHandlingBehaviour);
        }

        /// <summary>
        /// Collects changed values keyed by source property ID. An unset or unresolvable mapping
        /// target throws and discards every value gathered so far, because the exception ends the
        /// whole loop.
        /// </summary>
        private PropertyValues GetProperties(ObjVerEx source, ObjVerEx target, ErrorHandlingBehaviour propertyErrorHandlingBehaviour)
        {
            Dictionary<int, PropertyValue> properties =
                new Dictionary<int, PropertyValue>();
            var readPropertyMappings =
                Configuration?.ReadPropertyMappings ?? new List<ReadPropertyMapping>();

            foreach (var mapping in readPropertyMappings)
            {
                // Null entries in the mapping list are skipped without error.
                if (mapping != null)
                {
                    if (mapping.Target == null)
                        throw new ReadObjectActionException("Mapping target not set.");

                    // The mapping target is resolved in this action's Vault, and its ID is then
                    // used to read the property from the target object.
                    PropertyDef resolvedTarget =
                        mapping.Target.ResolveProperty(Vault);

                    if (resolvedTarget == null)
                        throw new ReadObjectActionException("Invalid mapping target.");

                    // A property missing on the target skips this mapping only.
                    var targetProperty = target.GetProperty(resolvedTarget.ID);
                    if (targetProperty == null)
                        continue;
                    var targetValue = targetProperty.Value;

                    // The source's current value is read before mapping so it can be compared with
                    // the incoming value.
                    PropertyValue propertyValue = source.GetProperty(mapping.ResolvedSource.ID);
                    // The error handling behaviour and SearchTimeout control how lookup-type values
                    // are mapped into this vault.
                    PropertyValue mappedValue = MapProperty(target, source, targetValue, mapping, propertyErrorHandlingBehaviour, this.SearchTimeout);

                    // Example: the source property is empty and the mapped value is empty, so
                    // nothing changes and the mapping is skipped.
                    if ((propertyValue?.Value == null
                        && mappedValue?.TypedValue == null))
                    {
                        _logger.Trace(
                               "Value of property {SourceProp} on source object {SourceObj} hasn't changed from version {SourceObjVer}.",
                    mapping.ResolvedSource.ID, source.TryGetObjIDString(), source.TryGetObjVerString());
                        continue;
                    }

                    // Example: source 5 and mapped 5 compare equal and are skipped. Source 5 with
                    // a null mapped value passes both checks and is written, clearing the
                    // property.
                    if (propertyValue?.Value != null &&
                        mappedValue?.TypedValue != null &&
                        MFilesHelpers.Compare(mappedValue?.TypedValue, propertyValue.Value) == 0)
                    {
                        _logger.Trace(
                               "Value of property {SourceProp} on source object {SourceObj} hasn't changed from version {SourceObjVer}.",
                    mapping.ResolvedSource.ID, source.TryGetObjIDString(), source.TryGetObjVerString());
                        continue;

                    }


                    // The source object is updated as each changed value is found, before the
                    // final write call.
                    source.SetProperty(
                           mappedValue);

                    _logger.Trace(
                        "Value of property {SourceProp} on source object {SourceObj} has changed from version {SourceObjVer}.",
                    mapping.ResolvedSource.ID, source.TryGetObjIDString(), source.TryGetObjVerString());

                    // Keyed by source property ID, so when two mappings write the same source
                    // property the later mapping's value wins.
                    properties[mapping.ResolvedSource.ID] = mappedValue;
                }
            }

            // The result is empty when no mapping changed anything, and GetUpdatedAndExceptions
            // treats an empty result as no property change.
            PropertyValues propertyValues = new PropertyValues();
            foreach (var prop in properties)
                propertyValues.Add(-1, prop.Value);

            return propertyValues;
        }
        #endregion
    }
}
