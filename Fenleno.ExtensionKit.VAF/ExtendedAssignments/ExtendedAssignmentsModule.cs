/*
 * Keeps a set of completion objects in sync with an assignment object when an event fires on it,
 * one completion per user who has completed it. RefreshAssignmentCompletions picks a filter with
 * IsMatch and GetMatchedFilter and checks the configuration. It then calls SyncCompletions, which
 * creates completions for newly completed users and deletes those of users still assigned. It
 * writes the resulting list onto the assignment and merges it into a source object.
 * CreateCompletion builds the new object's properties from the configured property definitions,
 * naming it through the template from GetNameTemplate.
 */
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Common.Modules;
using MFilesAPI;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.ExtendedAssignments;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;
using Serilog;
using SerilogTimings;
using MFCfg = MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.ExtendedAssignments
{
    public class ExtendedAssignmentsModule : BaseModule<Configuration, AdvancedModuleSettings>
    {
        public override ushort EventId => 8070;
        public override string Key { get; } = "ExtendedAssignments";
        public override string Name { get; } = "Extended assignments";
        public override string Description { get; } = "Enables creation of completion object on each assignment completion.";

        public ExtendedAssignmentsModule(MFiles.VAF.IApplicationLicense license, Config.Configuration appConfig) : base(license, appConfig) { }
       
        /// <summary>
        /// Takes the Assignments section of the application configuration, or null when no
        /// configuration is given.
        /// </summary>
        public sealed override Configuration GetConfigFromAppConfig(Config.Configuration appConfig)
        {
            if (appConfig == null) return null;
            else return appConfig.Assignments;
        }

        /// <summary>
        /// Runs only while the module is enabled and the assignment matches. The order of steps
        /// matters: the synced list, with new completions added and deleted ones removed, must
        /// exist before it is written to the assignment and then the source.
        /// </summary>
        public void RefreshAssignmentCompletions(EventHandlerEnvironment env)
        {
            if (!Enabled)
                return;
            var operation = Operation.At(LogEventLevel.Debug)?.Begin("Executing {ModuleName} event-triggered action for object {Obj}", Name, env?.ObjVerEx?.UniqueObjectID());
            try
            {
                var assignment = env?.ObjVerEx;
                if (!IsMatch(assignment, out var filter))
                {
                    // Cancelling the timed operation keeps an unmatched object from being logged
                    // as a completed run.
                    operation?.Cancel();
                    return;
                }

                //validate config
                var userProp = Config?.VaultStructure?.AssignmentCompletionProperties?.CompletionUser;
                if (userProp is null || userProp.IsEmpty)
                    throw new ArgumentNullException("CompletionUser", "Completion User property must be set in config!");

                // A reference property in the vault structure takes precedence over the filter's.
                // In All mode the filter is null, so the property must then come from the vault
                // structure or the exception below is thrown.
                var referenceProperty = Config?.VaultStructure?.AssignmentCompletionPropDef;
                if (referenceProperty is null || referenceProperty.IsEmpty)
                    referenceProperty = filter?.Source?.CompletionPropertyDef;

                if (referenceProperty is null || referenceProperty.IsEmpty || !referenceProperty.IsResolved)
                    throw new Exception("Invalid configuration. Reference property between assignment and completion must be set either in vault structure or filter!");

                var completions = SyncCompletions(assignment, userProp, filter, referenceProperty);

                SetCompletionsOnAssignment(assignment, completions, referenceProperty);

                // Unlike the two calls above, failures here are only logged, so the method can
                // still complete after a source update fails.
                SetCompletionsOnSource(filter, assignment, completions);

                Log.Information("Synced completions on assignment {Ob}.", assignment?.UniqueObjectID());
                operation?.Complete();
            }
            finally
            {
                // Disposing in finally ends the timing even when a step throws; SerilogTimings
                // reports an operation neither completed nor cancelled as abandoned.
                operation?.Dispose();
            }
        }

        /// <summary>
        /// Overwrites the reference property with the full list, dropping null entries, so links to
        /// deleted completions disappear from the assignment. Any failure is logged and rethrown
        /// wrapped, which aborts the refresh.
        /// </summary>
        void SetCompletionsOnAssignment(MFiles.VAF.Common.ObjVerEx assignment, List<MFiles.VAF.Common.ObjVerEx> completions, MFCfg.MFIdentifier assignmentCompletionProp)
        {
            try
            {
                if (assignment is null || completions is null)
                    return;

                if (assignmentCompletionProp is null || !assignmentCompletionProp.IsIDAvailable)
                    throw new Exception("Assignment completions property is not set.");

                // ToLookups turns the ObjIDs into the multi-select lookup value that
                // CreateProperty writes to the property.
                var completionsProp = assignment.CreateProperty(assignmentCompletionProp.ID, completions.Where(o => o != null).Select(o => o.ObjID).ToLookups(), assignment.Vault);
                assignment.SaveProperty(completionsProp);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error setting completions on assignment object.");
                throw new Exception("Error syncing completions.", ex);
            }
        }

        /// <summary>
        /// Merges the completions into the source object referenced by the assignment. Existing
        /// references there are kept, so completions deleted during sync are not removed from the
        /// source.
        /// </summary>
        void SetCompletionsOnSource(AssignmentFilter filter, MFiles.VAF.Common.ObjVerEx assignment, List<MFiles.VAF.Common.ObjVerEx> completions)
        {
            try
            {
                if (filter is null || assignment is null || completions is null)
                    return;

                // Returns silently when no filter matched (always the case in All mode) or its
                // source property is not resolved.
                if (filter.Source?.CompletionPropertyDef is null || !filter.Source.CompletionPropertyDef.IsResolved)
                    return;

                var source = assignment.GetDirectReference(filter?.Assignment?.SourcePropDef);

                if (source is null) return;
                var completionPropId = filter.Source.CompletionPropertyDef.ID;

                // A null result becomes an empty list so new completions can be appended.
                var prevCompletions = source.GetDirectReferences(completionPropId) ?? new List<MFiles.VAF.Common.ObjVerEx>();

                foreach (var completion in completions)
                {
                    if (completion is null)
                        continue;
                    // Duplicates are detected by object ID and type. Example: the source holds
                    // completion A and the list is A and B, so only B is added, giving A and B.
                    if (!prevCompletions.Any(o => o?.ID == completion.ID && o.Type == completion.Type))
                        prevCompletions.Add(completion);
                }

                var completionsProp = source.CreateProperty(completionPropId, prevCompletions.Select(o => o?.ObjID).ToLookups(), source.Vault);
                source.SaveProperty(completionsProp);
            }
            catch (Exception ex)
            {
                // Errors are swallowed after logging so the assignment update already saved stays
                // in effect.
                Log.Warning(ex, "Error setting completions on source object {Obj}.", assignment?.UniqueObjectID());
            }
        }

        /// <summary>
        /// In All mode every object matches with a null filter. In Selected mode a filter must
        /// match the object's class. Any other mode, or a missing config, gives no match.
        /// </summary>
        bool IsMatch(MFiles.VAF.Common.ObjVerEx assignment, out AssignmentFilter filter)
        {
            filter = null;
            if (Config?.ModuleMode == Configuration.AssignmentsMode.All)
                return true;
            else if (Config?.ModuleMode == Configuration.AssignmentsMode.Selected)
                filter = GetMatchedFilter(Config?.AssignmentFilter, assignment);
            return filter != null;
        }

        /// <summary>
        /// The first filter whose assignment class ID equals the object's class wins, so the order
        /// of the configured list decides ties.
        /// </summary>
        static AssignmentFilter GetMatchedFilter(IEnumerable<AssignmentFilter> filters, MFiles.VAF.Common.ObjVerEx assignment)
        {
            if (filters is null || assignment is null)
                return null;

            foreach (var filter in filters)
            {
                if (filter?.Assignment?.Class?.ID == assignment.Class)
                    return filter;
            }

            return null;
        }

        /// <summary>
        /// Returns the assignment's completions after creating missing ones and deleting those for
        /// users still assigned. Any failure is logged and rethrown wrapped.
        /// </summary>
        List<MFiles.VAF.Common.ObjVerEx> SyncCompletions(MFiles.VAF.Common.ObjVerEx assignment, MFCfg.MFIdentifier userProp, AssignmentFilter filter, MFCfg.MFIdentifier referenceProp)
        {
            try
            {
                // Users come from the built-in Completed By property; null lookups are skipped.
                var users = assignment?.GetLookups(MFBuiltInPropertyDef.MFBuiltInPropertyDefCompletedBy)?.Cast<Lookup>().Where(l => l != null)
                                                                  .Select(l => l.Item);

            // Existing completions are read through the reference property with latestVersion
            // false and brokenReferences true. A null result becomes an empty list so Add and
            // Remove below work.
            var objects = assignment?.GetDirectReferences(referenceProp, latestVersion: false, brokenReferences: true) ?? new List<MFiles.VAF.Common.ObjVerEx>();

            // Each linked completion is keyed by the first user in its user property. When several
            // completions share a user only the first is kept, and those without a user are skipped.
            var objectsByUser = objects.GroupBy(o => o?.GetLookups(userProp)?.Cast<Lookup>().Where(l => l != null).Select(l => l.Item).FirstOrDefault()).Where(g => g.Key != null).ToDictionary(g => g.Key, g => g.First());

                // The identifier is only set when the vault structure's Identifier property is
                // resolved and a filter matched, so in All mode it stays null.
                string completionsIdentifier = null;
                if (Config?.VaultStructure?.AssignmentCompletionProperties?.Identifier?.IsResolved == true)
                {
                    if (filter != null)
                        completionsIdentifier = filter.AssignmentCompletionIdentifier;
                }

                //create completion object for new users
                foreach (var user in users ?? new int[] { })
                {
                    // Example: Completed By holds users 5 and 7 and only user 5 has a completion,
                    // so one completion is created for user 7 and appended.
                    if (!objectsByUser.ContainsKey(user))
                    {
                        objects.Add(CreateCompletion(assignment, user, completionsIdentifier));
                    }
                }

                //remove completion object for users that are still assigned
                var previousReferenceUsers = assignment?.GetLookups(MFBuiltInPropertyDef.MFBuiltInPropertyDefAssignedTo)?.Cast<Lookup>().Where(l => l != null)
                                                                      .Select(l => l.Item);
                // A user who is still in Assigned To loses their completion. It is taken out of
                // both the list and the dictionary before the object itself is deleted from the
                // vault.
                foreach (var user in previousReferenceUsers ?? new int[] { })
                {
                    if (objectsByUser != null)
                    {
                        if (objectsByUser.ContainsKey(user))
                        {
                            var remove = objectsByUser[user];
                            objects.Remove(remove);
                            objectsByUser.Remove(user);
                            remove.Delete();
                        }
                    }
                }

                return objects;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error syncing completions.");
                throw new Exception("Error syncing completions.", ex);
            }
        }
        
        /// <summary>
        /// The class, name and user properties are required and throw when unset. Every other
        /// property is added only when configured. All exceptions come back wrapped in a single
        /// error.
        /// </summary>
        MFiles.VAF.Common.ObjVerEx CreateCompletion(MFiles.VAF.Common.ObjVerEx assignment, int user, string identifier = null)
        {
            try
            {
                if (assignment is null)
                    return null;

                // One timestamp is taken so every date and time property on the completion agrees.
                var currentDate = DateTime.UtcNow;

                AssignmentCompletionProperties props = Config?.VaultStructure?.AssignmentCompletionProperties;

                var vault = assignment.Vault;

                var completionValues = new PropertyValues();

                if (Config?.VaultStructure?.AssignmentCompletionClass is null || Config.VaultStructure.AssignmentCompletionClass.IsEmpty)
                    throw new ArgumentNullException("AssignmentCompletionClass", "Completion class must be set in config!");

                // Passing -1 as the index appends each value to the end of the collection.
                completionValues.Add(-1, PropertyValueCreation.CreateProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass, MFDataType.MFDatatypeLookup, Config.VaultStructure.AssignmentCompletionClass.ID));

                if (props?.CompletionName is null || props.CompletionName.IsEmpty)
                    throw new ArgumentNullException("CompletionName", "Completion Name property must be set in config!");

                var nameTemplate = GetNameTemplate(assignment, user);

                // The template is expanded against the assignment, so its placeholders take the
                // assignment's property values.
                completionValues.Add(-1, PropertyValueCreation.CreateProperty(props.CompletionName.ID, assignment.ExpandPlaceholderText(nameTemplate), vault));

                if (props.CompletionUser is null || props.CompletionUser.IsEmpty)
                    throw new ArgumentNullException("CompletionUser", "Completion User property must be set in config!");
                
                completionValues.Add(-1, PropertyValueCreation.CreateProperty(props.CompletionUser.ID, user, vault));

                if (props.Assignment != null && !props.Assignment.IsEmpty)
                    completionValues.Add(-1, PropertyValueCreation.CreateProperty(props.Assignment.ID, assignment.ID, vault));

                if (!string.IsNullOrWhiteSpace(identifier) && props.Identifier != null && !props.Identifier.IsEmpty)
                    completionValues.Add(-1, PropertyValueCreation.CreateProperty(props.Identifier.ID, identifier, vault));

                if (props.CompletionDate != null && !props.CompletionDate.IsEmpty)
                    completionValues.Add(-1, PropertyValueCreation.CreateProperty(props.CompletionDate.ID, MFDataType.MFDatatypeDate, currentDate));

                if (props.CompletionDateUTC != null && !props.CompletionDateUTC.IsEmpty)
                    completionValues.Add(-1, PropertyValueCreation.CreateProperty(props.CompletionDateUTC.ID, MFDataType.MFDatatypeDate, currentDate));

                if (props.CompletionTime != null && !props.CompletionTime.IsEmpty)
                    completionValues.Add(-1, PropertyValueCreation.CreateProperty(props.CompletionTime.ID, MFDataType.MFDatatypeTime, currentDate.ToLocalTime()));

                if (props.CompletionTimeUTC != null && !props.CompletionTimeUTC.IsEmpty)
                    completionValues.Add(-1, PropertyValueCreation.CreateProperty(props.CompletionTimeUTC.ID, MFDataType.MFDatatypeTime, currentDate));

                if (props.CompletionTimestamp != null && !props.CompletionTimestamp.IsEmpty)
                    completionValues.Add(-1, PropertyValueCreation.CreateProperty(props.CompletionTimestamp.ID, MFDataType.MFDatatypeTimestamp, currentDate));

                // A null vault or operations object yields ID -1. The returned ObjVerEx always
                // points at version 1 of the new object.
                var newObjId = vault?.ObjectOperations?.CreateNewObjectExQuick((int)Config?.VaultStructure?.AssignmentCompletionObjType, completionValues)?.ID ?? -1;
                return new MFiles.VAF.Common.ObjVerEx(vault, (int)Config.VaultStructure.AssignmentCompletionObjType, newObjId, 1);
            }
            catch (Exception ex)
            {
                throw new Exception("Error creating completion object.", ex);
            }
        }

        /// <summary>
        /// Returns a name template to be used for construction of completion object name
        /// </summary>
        /// <param name="assignment">Assignment object</param>
        /// <param name="user">ID of user from which assignment comes from</param>
        /// <returns></returns>
        string GetNameTemplate(MFiles.VAF.Common.ObjVerEx assignment, int user)
        {
            // Default template: property 0 of the assignment, filled in later by
            // ExpandPlaceholderText.
            string name = "%PROPERTY_0%";
            try
            {

                //default template name
                if (assignment == null)
                    return name;
                //get name from completion class
                if (Config?.VaultStructure?.AssignmentCompletionClass != null
                    && Config.VaultStructure.AssignmentCompletionClass.IsIDAvailable)
                {
                    // When the class lookup works, its name is prefixed. Example: class "Review
                    // completion" and account "user1" give "Review completion - %PROPERTY_0% -
                    // user1".
                    var cls = assignment.Vault?.ClassOperations?.GetObjectClass(Config.VaultStructure.AssignmentCompletionClass.ID);
                    if (!string.IsNullOrWhiteSpace(cls?.Name))
                    {
                        name = cls.Name + " - " + name;
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures only log at Verbose level and keep whatever name was built so far, so a
                // naming problem never stops creation.
                Log.Verbose(ex, "Error constructing template name from class for object {Obj}.", assignment.UniqueObjectID());
            }

            try
            {
                //get name from user
                if (user > 0)
                {
                    var login = assignment.Vault?.UserOperations?.GetLoginAccountOfUser(user);
                    if (!string.IsNullOrWhiteSpace(login?.AccountName))
                    {
                        name += " - " + login.AccountName;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Verbose(ex, "Error constructing template name from login account for object {Obj}.", assignment.UniqueObjectID());
            }

            return name;
        }
    }
}
