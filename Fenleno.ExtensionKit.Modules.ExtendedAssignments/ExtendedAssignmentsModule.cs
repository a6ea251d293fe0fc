/*
 * Keeps one completion object per user on an M-Files assignment and mirrors those completions onto
 * a related source object. RefreshAssignmentCompletions checks the module mode and filters through
 * IsMatch and resolves the reference property with GetRefProperty. SyncCompletions then creates
 * completions for users in Completed By and deletes those of users listed in Assigned To, and the
 * resulting list is written back onto the assignment. AddAssignmentCompletionOnSource reads the
 * completions already referenced by the assignment and merges them into the completion property of
 * the source object. Missing required settings raise exceptions, while failures on the source side
 * are only logged.
 */
using MFilesAPI;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Logging;
using Fenleno.ExtensionKit.Modules.ExtendedAssignments.Config;
using Fenleno.ExtensionKit.Modules.ExtendedAssignments.Exceptions;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.Modules.ExtendedAssignments
{
    ///<summary>
    ///  Module for generating completions for assignments
    ///</summary>
    public class ExtendedAssignmentsModule : BaseModule<Config.Configuration, AdvancedModuleSettings>
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public override ushort EventId => 8070;
        /// <summary>
        /// Key and Name are fixed strings; Name is also built into the message of each Operation
        /// started by the two public handlers.
        /// </summary>
        public override string Key => "ExtendedAssignments";
        public override string Name => "Extended Assignments";
        public override string Description => "Enables creation of completion object on each assignment completion.";
        
        public ExtendedAssignmentsModule(IApplicationLicense license, Config.Configuration appConfig, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : 
            base(license, appConfig, env, vaultApplicationClassName, permanentVault, taskManager)
        {

        }

        /// <summary>
        /// Event handler entry point that brings the completion objects of one assignment into line
        /// with its Completed By and Assigned To users, then saves the list of completions on the
        /// assignment.
        /// </summary>
        public void RefreshAssignmentCompletions(EventHandlerEnvironment env)
        {
            // When the base module reports itself disabled, nothing is logged, read or written.
            if (!Enabled)
                return;

            Operation operation = new Operation(_logger, "Executing assignments completion refresh in module " + Name + " for object " +
                env?.ObjVerEx?.TryGetObjIDString() + ", version " + env?.ObjVerEx?.TryGetObjVerString(), LogLevel.Debug, LogLevel.Trace);

            try
            {
                //Get the object for which we are refreshing completions
                var assignment = env?.ObjVerEx;

                //Check if the module is set up and if the object is set up to be checked with it
                if (!IsMatch(assignment, out var filter))
                {
                    // No matching filter in Selected mode ends the run as cancelled rather than
                    // completed.
                    operation?.Cancel();
                    return;
                }
                
                // Fails early when the completion user property is not configured, before any
                // completion object is created or deleted; the identifier is used to read the user
                // from each existing completion.
                var user = GetUser();
                var refProp = GetRefProperty(filter);

                // Creation and deletion must come first, because the list SyncCompletions returns
                // is exactly what is saved onto the assignment next.
                var completions = SyncCompletions(assignment, user, filter, refProp);

                SetCompletionsOnAssignment(assignment, completions, refProp);

                _logger.Info("Synced completions on assignment {Ob}, version {ObjVer}.", assignment?.TryGetObjIDString(), assignment?.TryGetObjVerString());

                operation?.Complete();
            }
            finally
            {
                // Runs on every path, including cancellation and exceptions thrown by the sync or
                // save steps.
                operation?.Dispose();
            }
        }

        /// <summary>
        /// Replaces the value of the reference property on the assignment with lookups to every
        /// non-null completion in the list and saves it.
        /// </summary>
        private void SetCompletionsOnAssignment(ObjVerEx assignment, List<ObjVerEx> completions, MFIdentifier assignmentCompletionProp)
        {
            try
            {
                //Check if config element is set
                if (assignment is null || completions is null)
                {
                    // Null input leaves the assignment unchanged without logging.
                    return;
                }

                // This exception is caught by the catch below, logged and wrapped again, so
                // callers see it as the inner exception.
                if ((assignmentCompletionProp is null) || (!assignmentCompletionProp.IsIDAvailable))
                {
                    throw new Exceptions.ExtendedAssignmentsException("Assignment completions property is not set.");
                }

                //Set the prop def
                var completionPropDef = assignmentCompletionProp.ID;

                // Null entries are dropped here; CreateCompletion returns null when given a null
                // assignment, and such nulls can reach this list.
                var completionsLookups = completions
                    .Where(o => o != null)
                    .Select(o => o.ObjID)
                    .ToLookups();

                //Create the propval
                var completionsPropertyValue = PropertyValueCreation.CreateProperty(completionPropDef, completionsLookups, assignment.Vault);

                //Set the completion structure property
                assignment.SaveProperty(completionsPropertyValue);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error setting completions on assignment object.");
                // Unlike SetCompletionsOnSource, failures here propagate and abort
                // RefreshAssignmentCompletions before it logs success.
                throw new ExtendedAssignmentsException("Error syncing completions.", ex);
            }
        }

        /// <summary>
        /// Event handler entry point that copies the completions referenced by the assignment into
        /// the completion property of its source object.
        /// </summary>
        public void AddAssignmentCompletionOnSource(EventHandlerEnvironment env)
        {
            if (!Enabled)
                return;

            Operation operation = new Operation(_logger, "Executing adding assignment completion to source in module " + Name + " for object " +
                env?.ObjVerEx?.TryGetObjIDString() + ", version " + env?.ObjVerEx?.TryGetObjVerString(), LogLevel.Debug, LogLevel.Trace);

            try
            {
                var assignment = env?.ObjVerEx;

                if (!IsMatch(assignment, out var filter))
                {
                    operation?.Cancel();
                    return;
                }

                var refProp = GetRefProperty(filter);

                // A null assignment yields an empty list, so the source step receives no
                // completions to add.
                var completions = assignment?.GetDirectReferences(refProp, false, true) ?? new List<ObjVerEx>();

                SetCompletionsOnSource(filter, assignment, completions);

                _logger.Info("Completions on assignment {Obj}, version {ObjVer} added to source object.", assignment?.TryGetObjIDString(), assignment?.TryGetObjVerString());

                operation?.Complete();
            }
            finally
            {
                operation?.Dispose();
            }
        }

        /// <summary>
        /// Merges the completions into the existing completion references of the source object and
        /// saves the combined list; it only adds and never removes references.
        /// </summary>
        private void SetCompletionsOnSource(AssignmentFilter filter, ObjVerEx assignment, List<ObjVerEx> completions)
        {
            try
            {
                //Check if config element is set
                if (filter is null || assignment is null || completions is null)
                {
                    // In All mode IsMatch leaves the filter null, so this method returns here and
                    // the source is never updated.
                    return;
                }

                // Without a resolved completion property on the filter source, there is nowhere to
                // write and the method exits silently.
                if ((filter.Source?.CompletionPropertyDef?.IsResolved != true))
                {
                    return;
                }

                //We cannot create the completions if assignment has no reference to source. In that case do nothing
                var sourceObject = assignment.GetDirectReference(filter.Assignment?.SourcePropDef);

                if (sourceObject is null)
                {
                    return;
                }

                //Set the prop def
                var completionPropDef = filter.Source.CompletionPropertyDef.ID;

                //Get the references
                var sourceCompletionObjects = sourceObject.GetDirectReferences((MFIdentifier)completionPropDef, false, false);

                // Treats a missing value as no existing references so the merge below can still
                // add to it.
                if (sourceCompletionObjects is null)
                {
                    sourceCompletionObjects = new List<ObjVerEx>();
                }
                
                foreach (var cmObject in completions)
                {
                    if (cmObject is null)
                    {
                        continue;
                    }

                    // Duplicates are detected by both ID and type; for example existing references
                    // 3 and 4 merged with completions 4 and 9 give 3, 4, 9.
                    if (!sourceCompletionObjects.Any((o) => o != null && o.ID == cmObject.ID && o.Type == cmObject.Type))
                    {
                        sourceCompletionObjects.Add(cmObject);
                    }
                }
                
                // The whole merged list is written back, so references already on the source are
                // kept alongside the new ones.
                var completionsLookups = sourceCompletionObjects
                    .Select(o => o?.ObjID)
                    .ToLookups();

                //Create the propval
                var completionsPropertyValue = PropertyValueCreation.CreateProperty(completionPropDef, completionsLookups, sourceObject.Vault);

                //Set the completion structure property
                sourceObject.SaveProperty(completionsPropertyValue);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a source-side failure does not fail the
                // event handler.
                _logger.Warn(ex, "Error setting completions on source object {Obj}, version {ObjVer}.", assignment?.TryGetObjIDString(), assignment?.TryGetObjVerString());
            }
        }

        private MFIdentifier GetRefProperty(AssignmentFilter filter)
        {
            // The vault-structure setting takes precedence; the filter's source completion
            // property is used only when the vault-structure one is null or empty, and in All mode
            // there is no filter, so the vault-structure setting is then required.
            var refProperty = Config?.VaultStructure?.AssignmentCompletionPropDef?.IsEmpty == false ? Config.VaultStructure.AssignmentCompletionPropDef : filter?.Source?.CompletionPropertyDef;

            // A property that is set but unresolved in the vault is rejected just like a missing
            // one, so the handler stops before touching any object.
            if (refProperty is null || refProperty.IsEmpty || !refProperty.IsResolved)
            {
                throw new ExtendedAssignmentsException("Invalid configuration. Reference property between assignment and completion must be set either in vault structure or filter!");
            }

            return refProperty;
        }

        /// <summary>
        /// Returns the configured property that holds the user on a completion object, not a user
        /// ID; throws when it is missing or empty.
        /// </summary>
        private MFIdentifier GetUser()
        {
            var user = Config?.VaultStructure?.AssignmentCompletionProperties?.CompletionUser;

            if (user is null || user.IsEmpty)
            {
                throw new ArgumentNullException("CompletionUser", "Completion User property must be set in config!");
            }

            return user;
        }

        /// <summary>
        /// Decides whether the assignment is handled and which filter applies; the filter stays
        /// null in All mode.
        /// </summary>
        private bool IsMatch(ObjVerEx assignment, out AssignmentFilter filter)
        {
            filter = null;

            if (Config?.ModuleMode == Fenleno.ExtensionKit.Modules.ExtendedAssignments.Config.Configuration.AssignmentsMode.All)
            {
                return true;
            }

            // In Selected mode the result depends entirely on finding a filter for the object
            // class; any other mode returns false.
            if (Config?.ModuleMode == Fenleno.ExtensionKit.Modules.ExtendedAssignments.Config.Configuration.AssignmentsMode.Selected)
            {
                filter = GetMatchedFilter(Config?.AssignmentFilter, assignment);
            }

            return filter != null;
        }

        /// <summary>
        /// Returns the first filter whose assignment class equals the object class, so with two
        /// filters for the same class the earlier one in configuration order wins.
        /// </summary>
        private static AssignmentFilter GetMatchedFilter(IEnumerable<AssignmentFilter> filters, ObjVerEx assignment)
        {
            if (filters is null || assignment is null)
            {
                return null;
            }

            foreach (var filter in filters)
            {
                // A filter with no class configured gives a null ID here, which never equals the
                // class of an object.
                if (filter?.Assignment?.Class?.ID == assignment.Class)
                {
                    return filter;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the updated completion list for the assignment: new completions for users in
        /// Completed By without one, minus deleted completions of users in Assigned To.
        /// </summary>
        private List<ObjVerEx> SyncCompletions(ObjVerEx assignment, MFIdentifier userProp, AssignmentFilter filter, MFIdentifier referenceProp)
        {
            try
            {
                //Retrieve the user list
                var users = assignment?.GetLookups((MFIdentifier)MFBuiltInPropertyDef.MFBuiltInPropertyDefCompletedBy)?
                    .Cast<Lookup>()
                    .Where(l => l != null)
                    .Select(l => l.Item);
                
                //Retrieve the completion objects
                var completionObjects = assignment?.GetDirectReferences(referenceProp, false, true);

                if (completionObjects is null)
                {
                    completionObjects = new List<ObjVerEx>();
                }

                // Keyed by the first non-null user lookup on each completion. When several
                // completions share a user only the first is kept, and those without a user are
                // skipped.
                var userSubStructure = completionObjects.GroupBy(o =>
                {
                    if (o is null)
                        return (int?)null;
                    var user = o.GetLookups(userProp);
                    if (user is null)
                        return (int?)null;
                    var lookups = user.Cast<Lookup>();
                    return lookups.Where(l => l != null).Select(l => l.Item).FirstOrDefault();
                }).Where(g => g.Key != null).ToDictionary(g => g.Key, g => g.First());

                // A completion identifier is passed on only when the identifier property is
                // resolved and a filter matched, so All mode always creates completions without
                // one.
                string completionName = null;
                if (Config != null && Config.VaultStructure != null && Config.VaultStructure.AssignmentCompletionProperties != null)
                    if (Config.VaultStructure.AssignmentCompletionProperties.Identifier?.IsResolved == true)
                        if (filter != null)
                            completionName = filter.AssignmentCompletionIdentifier;

                //Go through the users and create missing completion objects
                //No need to remove completions objects for deallocated users, this should be handled via removing the dependent objects when user is deleted

                IEnumerable<int> usersEnumerable = users;
                if (users == null)
                    usersEnumerable = new int[0];

                // Example: existing completions for users 5 and 8 and Completed By 5, 7, 8 means
                // only user 7 gets a new completion.
                foreach (int personalId in usersEnumerable)
                {
                    if (userSubStructure.ContainsKey(personalId))
                        continue;

                    // The new completion is not put into userSubStructure, so the deletion loop
                    // below can only remove completions that existed before this call.
                    completionObjects.Add(CreateCompletion(assignment, personalId, completionName));
                }

                //Go through the assigned users and delete their completion objects
                IEnumerable<int> completionEnumerable = assignment?.GetLookups((MFIdentifier)MFBuiltInPropertyDef.MFBuiltInPropertyDefAssignedTo)?
                    .Cast<Lookup>()
                    .Where(l => l != null)
                    .Select(l => l.Item);
                if (completionEnumerable == null)
                    completionEnumerable = new int[0];

                // Example: with completions for users 5 and 8 and user 5 in Assigned To, the
                // completion of user 5 is deleted and only that of user 8 remains.
                foreach (int personalId in completionEnumerable)
                {
                    if (userSubStructure?.ContainsKey(personalId) != true)
                        continue;

                    var oldCompletionObj = userSubStructure[personalId];

                    // The entry leaves the dictionary and the returned list before the vault
                    // delete, so the saved reference list no longer points at the removed object.
                    userSubStructure.Remove(personalId);
                    completionObjects.Remove(oldCompletionObj);

                    oldCompletionObj.Delete();
                }

                return completionObjects;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error syncing completions.");
                // The exception is wrapped so RefreshAssignmentCompletions ends without saving
                // anything onto the assignment.
                throw new ExtendedAssignmentsException("Error syncing completions.", ex);
            }
        }

        /// <summary>
        /// Creates one completion object for a user, filling required class, name and user
        /// properties and whichever optional properties are configured, and returns it as version
        /// 1.
        /// </summary>
        private ObjVerEx CreateCompletion(ObjVerEx assignment, int user, string identifier = null)
        {
            try
            {
                //Check if assignment is null
                if (assignment is null)
                {
                    return null;
                }

                // One UTC instant is taken up front so every date and time property on this
                // completion describes the same moment.
                var completionDate = DateTime.UtcNow;
                var completionProperties = Config?.VaultStructure?.AssignmentCompletionProperties;

                var vault = assignment.Vault;

                PropertyValues completionProperty = new PropertyValuesClass();

                var completionClass = Config?.VaultStructure?.AssignmentCompletionClass;

                // Class, name and user are required; each missing setting throws, and the catch
                // below wraps it in ExtendedAssignmentsException.
                if (completionClass is null || Config.VaultStructure.AssignmentCompletionClass.IsEmpty)
                    throw new ArgumentNullException("AssignmentCompletionClass", "Completion class must be set in config!");

                // An index of -1 appends the property value at the end of the collection.
                completionProperty.Add(-1, PropertyValueCreation.CreateProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass, MFDataType.MFDatatypeLookup, Config.VaultStructure.AssignmentCompletionClass.ID));

                if (completionProperties?.CompletionName is null || completionProperties.CompletionName.IsEmpty)
                    throw new ArgumentNullException("CompletionName", "Completion Name property must be set in config!");

                var completionNameTemplate = GetNameTemplate(assignment, user);
                // The template placeholders are expanded against the assignment, so the name
                // reflects the assignment properties at creation time.
                completionProperty.Add(-1, PropertyValueCreation.CreateProperty(completionProperties.CompletionName.ID, assignment.ExpandPlaceholderText(completionNameTemplate, true, false), vault));

                if (completionProperties.CompletionUser is null || completionProperties.CompletionUser.IsEmpty)
                    throw new ArgumentNullException("CompletionUser", "Completion User property must be set in config!");

                completionProperty.Add(-1, PropertyValueCreation.CreateProperty(completionProperties.CompletionUser.ID, user, vault));

                if (completionProperties.Assignment != null)
                {
                    if (!completionProperties.Assignment.IsEmpty)
                        completionProperty.Add(-1, PropertyValueCreation.CreateProperty(completionProperties.Assignment.ID, assignment.ID, vault));
                }

                // The identifier is written only when both a non-blank value was passed and its
                // property is configured.
                if (!String.IsNullOrWhiteSpace(identifier))
                {
                    if (completionProperties.Identifier != null)
                    {
                        if (!completionProperties.Identifier.IsEmpty)
                            completionProperty.Add(-1, PropertyValueCreation.CreateProperty(completionProperties.Identifier.ID, identifier, vault));
                    }
                }

                // Each optional property is skipped when it is null or empty, so unconfigured
                // properties are simply absent from the new object.
                if (completionProperties.CompletionDate != null)
                {
                    if (!completionProperties.CompletionDate.IsEmpty)
                        completionProperty.Add(-1, PropertyValueCreation.CreateProperty(completionProperties.CompletionDate.ID, MFDataType.MFDatatypeDate, completionDate));
                }

                if (completionProperties.CompletionDateUTC != null)
                {
                    if (!completionProperties.CompletionDateUTC.IsEmpty)
                        completionProperty.Add(-1, PropertyValueCreation.CreateProperty(completionProperties.CompletionDateUTC.ID, MFDataType.MFDatatypeDate, completionDate));
                }

                // Only this time property is converted to server local time; the date, UTC and
                // timestamp properties receive the UTC value unchanged.
                if (completionProperties.CompletionTime != null)
                {
                    if (!completionProperties.CompletionTime.IsEmpty)
                        completionProperty.Add(-1, PropertyValueCreation.CreateProperty(completionProperties.CompletionTime.ID, MFDataType.MFDatatypeTime, completionDate.ToLocalTime()));
                }

                if (completionProperties.CompletionTimeUTC != null)
                {
                    if (!completionProperties.CompletionTimeUTC.IsEmpty)
                        completionProperty.Add(-1, PropertyValueCreation.CreateProperty(completionProperties.CompletionTimeUTC.ID, MFDataType.MFDatatypeTime, completionDate));
                }

                if (completionProperties.CompletionTimestamp != null)
                {
                    if (!completionProperties.CompletionTimestamp.IsEmpty)
                        completionProperty.Add(-1, PropertyValueCreation.CreateProperty(completionProperties.CompletionTimestamp.ID, MFDataType.MFDatatypeTimestamp, completionDate));
                }

                // If the vault or its object operations are null, no object is created and the ID
                // becomes null.
                var newObjectID = vault?.ObjectOperations?.CreateNewObjectExQuick((int)Config.VaultStructure.AssignmentCompletionObjType, completionProperty, null, false, true, null);

                // A null ID falls back to -1, and the returned object always refers to version 1.
                var completionObj = new ObjVerEx(vault, (int)Config.VaultStructure.AssignmentCompletionObjType, newObjectID ?? -1, 1);

                return completionObj;
            }
            catch (Exception ex)
            {
                throw new ExtendedAssignmentsException("Error creating completion object.", ex);
            }
        }

        /// <summary>
        /// Builds the name template as optional class name, placeholder, then optional login
        /// account; for class "Completion" and account "user1" the result is "Completion -
        /// %PROPERTY_0% - user1".
        /// </summary>
        private string GetNameTemplate(ObjVerEx assignment, int user)
        {
            // The placeholder is the base of every template and is expanded later by
            // ExpandPlaceholderText in CreateCompletion.
            var template = "%PROPERTY_0%";

            if (assignment is null)
            {
                return template;
            }

            try
            {
                var completionClass = Config?.VaultStructure?.AssignmentCompletionClass;

                if (completionClass != null && completionClass.IsIDAvailable)
                {
                    var completionClassObj = assignment.Vault?.ClassOperations?.GetObjectClass(Config.VaultStructure.AssignmentCompletionClass.ID);

                    if (!String.IsNullOrWhiteSpace(completionClassObj?.Name))
                    {

                        template = $"{completionClassObj.Name} - {template}";
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed class lookup is logged only at Trace level and the template keeps just
                // the placeholder part.
                _logger.Trace(ex, "Error constructing template name from class for object {Obj}, version {ObjVer}.", assignment.TryGetObjIDString(), assignment.TryGetObjVerString());
            }

            try
            {
                // User IDs of zero or below skip the account lookup, leaving the name without an
                // account suffix.
                if (user > 0)
                {
                    var acc = assignment?.Vault?.UserOperations?.GetLoginAccountOfUser(user);

                    if (!String.IsNullOrWhiteSpace(acc?.AccountName))
                    {
                        template = $"{template} - {acc.AccountName}";
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.Trace(ex, "Error constructing template name from login account for object {Obj}, version {ObjVer}.", assignment.TryGetObjIDString(), assignment.TryGetObjVerString());
            }
            
            // Each of the two steps can fail on its own, so the result may have either, both or
            // neither of its parts added.
            return template;
        }
    }
}
