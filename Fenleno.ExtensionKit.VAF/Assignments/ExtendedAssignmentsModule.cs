/*
 * Keeps completion objects in step with the users marked complete on an assignment.
 * RefreshAssignmentCompletions checks that the module is enabled and that the object matches the
 * configured mode or a class filter, then validates the configured properties. SyncCompletions
 * creates and deletes completion objects and returns the list that is kept. That list is written
 * to the assignment's reference property and then merged into the source object's completion
 * property. Failures while syncing or writing the assignment are rethrown wrapped; a failure on
 * the source side is only logged.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Assignments.Config;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.VAF.Helpers.Extensions;
using AssignmentsMode = Fenleno.ExtensionKit.VAF.Assignments.Config.Configuration.AssignmentsMode;

namespace Fenleno.ExtensionKit.VAF.Assignments
{
    public class ExtendedAssignmentsModule : BaseModule<Fenleno.ExtensionKit.VAF.Assignments.Config.Configuration>
    {
		public ExtendedAssignmentsModule(ushort eventId, string name, string prettyName, string description, IApplicationLicense license, Config.Configuration config) : base(eventId, name, prettyName, description, license, config)
        {
        }

		/// <summary>
		/// Entry point for the event handler. It does nothing beyond cancelling the timing
		/// operation when the module is disabled or the object matches no filter.
		/// </summary>
		public void RefreshAssignmentCompletions(EventHandlerEnvironment env)
		{
			using (var logAction = SerilogTimings.Operation.At(Serilog.Events.LogEventLevel.Debug).Begin("Executing {Module} event-triggered action for object {Obj}", Name, env.ObjVerEx?.UniqueObjectID()).EnrichWith("ModuleName", Name, false))
			{
				if (!Enabled)
				{
					logAction.Cancel();
				}
				else
				{
					ObjVerEx currentObject = env.ObjVerEx;
					if (!IsMatch(currentObject, out AssignmentFilter filter))
					{
						logAction.Cancel();
					}
					else
					{
						if (Config.VaultStructure.AssignmentCompletionProperties.CompletionUserProp == null || Config.VaultStructure.AssignmentCompletionProperties.CompletionUserProp.IsEmpty)
						{
							throw new ArgumentNullException("Completion User property", "Completion User property must be set in config!");
						}

						// The vault-structure reference property wins when it is set; otherwise
						// the filter's source CompletionPropertyDef is used. In All mode the
						// filter is null, so only the vault-structure value can supply it.
						MFIdentifier refProp = (Config?.VaultStructure?.AssignmentCompletionPropDef?.IsEmpty == false ? Config.VaultStructure.AssignmentCompletionPropDef : null) ?? filter?.Source?.CompletionPropertyDef;
						if (refProp == null || (refProp.IsEmpty || !refProp.IsResolved))
						{
							throw new Exception("Invalid config. Reference property between assignment and completion must be set either in vault structure or filter!");
						}
						// Syncing has to run first because it creates and deletes completion
						// objects; both later writes use the list it returns.
						var completions = SyncCompletions(currentObject, Config.VaultStructure.AssignmentCompletionProperties.CompletionUserProp, filter, refProp);
						SetCompletionsOnAssignment(currentObject, completions, refProp);
						SetCompletionsOnSource(filter, currentObject, completions);

						Log.Information("Synced completions on assignment {Ob}.", (currentObject != null) ? currentObject.UniqueObjectID() : null);
						logAction.Complete();
					}
				}
			}
		}

		private void SetCompletionsOnAssignment(ObjVerEx assignment, List<ObjVerEx> completions, MFIdentifier refProp)
		{
			try
			{
				// Sets the reference property to the synced list, so completions deleted during
				// the sync are no longer referenced from the assignment.
				PropertyValue referenceProperty = PropertyValueCreation.CreateProperty(refProp.ID, completions.Select(o=> o.ObjID).ToLookups(), assignment.Vault);
				assignment.SaveProperty(referenceProperty);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Error setting completions on assignment object.");
				throw new Exception("Error syncing completions.", ex);
			}
		}

		private void SetCompletionsOnSource(AssignmentFilter filter, ObjVerEx assignment, List<ObjVerEx> completions)
		{
			try
			{
				// Without a resolved completion property on the filter's source, the source is
				// left untouched.
				if (filter == null || filter.Source == null || (filter.Source.CompletionPropertyDef == null || !filter.Source.CompletionPropertyDef.IsResolved))
				{
					return;
				}
				ObjVerEx source = assignment.GetDirectReference(filter.Assignment.SourcePropDef);
				if (source != null)
				{
					var refProp = filter.Source.CompletionPropertyDef.ID;
					// Existing references are kept and only completions not already present,
					// compared by ID and type, are added; nothing is removed from the source here.
					List<ObjVerEx> allCompletions = source.GetDirectReferences(refProp, false, false);
					foreach (ObjVerEx c in completions)
					{
						if (!allCompletions.Any(o=>o.ID==c.ID && o.Type == c.Type))
						{
							allCompletions.Add(c);
						}
					}
					PropertyValue referenceProperty = PropertyValueCreation.CreateProperty(refProp, allCompletions.Select(o => o.ObjID).ToLookups(), source.Vault);
					source.SaveProperty(referenceProperty);
				}
			}
			catch (Exception ex)
			{
				// Not rethrown, so a failure here does not stop RefreshAssignmentCompletions after
				// the assignment has been saved.
				Log.Warning(ex, "Error setting completions on source object");
			}
		}

		private bool IsMatch(ObjVerEx assignment, out AssignmentFilter filter)
		{
			filter = null;
			// All mode matches every object with a null filter. Selected mode matches only via a
			// class filter, and any other mode or a null config gives false.
			if (!(Config is null) && Config.ModuleMode == AssignmentsMode.All)
			{
				return true;
			}
			if (!(Config is null) && Config.ModuleMode == AssignmentsMode.Selected)
			{
				filter = GetMatchedFilter(Config?.AssignmentFilter, assignment);
			}
			return filter != null;
		}

		private static AssignmentFilter GetMatchedFilter(IEnumerable<AssignmentFilter> filters, ObjVerEx assignment)
		{
			if (filters is null || assignment is null)
			{
				return null;
			}
			// The first filter whose assignment class ID equals the object's class wins. For
			// filters on classes 10, 12 and 10, an object of class 10 gets the first one. A null
			// filter or class yields a null ID, which never equals the class.
			foreach (AssignmentFilter f in filters ?? new AssignmentFilter[0])
			{
                int? classId = f?.Assignment?.Class?.ID;
                if (classId == assignment.Class)
                {
					return f;
				}
			}
			return null;
		}

		private List<ObjVerEx> SyncCompletions(ObjVerEx assignment, MFIdentifier userProp, AssignmentFilter filter, MFIdentifier referenceProp)
		{
			try
			{
				// The users marked complete on the assignment are the ones who should each have a
				// completion object.
				IEnumerable<int> users = assignment.GetLookups((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefMarkedAsComplete)?.Cast<Lookup>().Select(l=>l.Item);
				List<ObjVerEx> completions = assignment.GetDirectReferences(referenceProp, removeDeleted: false, removeMissing: true);
				if (completions is null)
				{
					completions = new List<ObjVerEx>();
				}
				// Completions are keyed by the first user on their user property. When several
				// completions share a user only the first is kept, and those without a user are
				// skipped.
				Dictionary<int?, ObjVerEx> completionUsers = completions.GroupBy<ObjVerEx, int?>(o =>
				{
					Lookups lookups = o.GetLookups(userProp);
					if (lookups is null)
					{
						return null;
					}
					return lookups.Cast<Lookup>().Select(l => l.Item).FirstOrDefault();
				}).Where(g => g.Key != null).ToDictionary(g => g.Key, g => g.First());
				// An identifier is written only when IdentifierProp is resolved and a filter
				// matched. The filter's text is passed on as is, without placeholder expansion.
				string identifierTemplate = null;
				bool useIdentifier = Config?.VaultStructure?.AssignmentCompletionProperties?.IdentifierProp?.IsResolved == true;
                if(useIdentifier && filter != null)
                {
					identifierTemplate = filter.AssignmentCompletionIdentifier;
                }
				// With users 5 and 7 marked complete and an existing completion keyed to 5, only
				// one new completion, for user 7, is created and appended.
				foreach (int userId in users ?? new int[0])
				{
					if (completionUsers == null || !completionUsers.ContainsKey(userId))
					{
						completions.Add(CreateCompletion(assignment, userId, identifierTemplate));
					}
				}
				// Each user in Assigned to who has a keyed completion loses it. The completion is
				// taken off the dictionary and the list and is deleted. Completions created above
				// are not in the dictionary, so they are never deleted in the same run.
				IEnumerable<int> toRemove = (assignment.GetLookups((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefAssignedTo))?.Cast<Lookup>().Select(l => l.Item);
				foreach (int toBeRemovedUser in toRemove ?? new int[0])
				{
					if (completionUsers != null && completionUsers.ContainsKey(toBeRemovedUser))
					{
						ObjVerEx toBeRemovedCompletion = completionUsers[toBeRemovedUser];
						completionUsers.Remove(toBeRemovedUser);
						completions.Remove(toBeRemovedCompletion);
						toBeRemovedCompletion.Delete();
					}
				}
				return completions;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Error syncing completions.");
				throw new Exception("Error syncing completions.", ex);
			}
		}

		/// <summary>
		/// Class, name and user are required and throw when unset. The assignment, identifier and
		/// date and time properties are added only when configured. Every exception is rethrown
		/// wrapped.
		/// </summary>
		private ObjVerEx CreateCompletion(ObjVerEx assignment, int user, string identifier = null)
		{
			try
			{
				// One captured instant feeds every date, time and timestamp property, so the local
				// and UTC values describe the same moment.
				DateTime now = DateTime.UtcNow;
				AssignmentCompletionProperties props = Config.VaultStructure.AssignmentCompletionProperties;
				Vault vault = assignment.Vault;
				PropertyValues values = new PropertyValuesClass();
				if (Config.VaultStructure.AssignmentCompletionClass is null)
				{
					throw new ArgumentNullException("Completion class", "Completion class must be set in config!");
				}
				if (Config.VaultStructure.AssignmentCompletionClass.IsEmpty)
				{
					throw new ArgumentNullException("Completion class", "Completion class must be set in config!");
				}
				values.Add(-1, PropertyValueCreation.CreateProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass, MFDataType.MFDatatypeLookup, base.Config.VaultStructure.AssignmentCompletionClass.ID));
				if (props.CompletionNameProp is null || props.CompletionNameProp.IsEmpty)
				{
					throw new ArgumentNullException("Completion Name property", "Completion Name property must be set in config!");
				}
				string nameTemplate = GetNameTemplate(assignment, user);
				// The name template is expanded against the assignment, so its placeholder takes
				// the assignment's own property value.
				values.Add(-1, PropertyValueCreation.CreateProperty(props.CompletionNameProp.ID, assignment.ExpandPlaceholderText(nameTemplate, true, false), vault));
				if (props.CompletionUserProp is null || props.CompletionUserProp.IsEmpty)
				{
					throw new ArgumentNullException("Completion User property", "Completion User property must be set in config!");
				}
				values.Add(-1, PropertyValueCreation.CreateProperty(props.CompletionUserProp.ID, user, vault));
				if (!(props.AssignmentProp is null) && !props.AssignmentProp.IsEmpty)
				{
					values.Add(-1, PropertyValueCreation.CreateProperty(props.AssignmentProp.ID, assignment.ID, vault));
				}
				if (!string.IsNullOrWhiteSpace(identifier) && !(props.IdentifierProp is null) && !props.IdentifierProp.IsEmpty)
				{
					values.Add(-1, PropertyValueCreation.CreateProperty(props.IdentifierProp.ID, identifier, vault));
				}
				if (!(props.CompletionDateProp is null) && !props.CompletionDateProp.IsEmpty)
				{
					values.Add(-1, PropertyValueCreation.CreateProperty(props.CompletionDateProp.ID, MFDataType.MFDatatypeDate, now.ToLocalTime()));
				}
				if (!(props.CompletionDateUTCProp is null) && !props.CompletionDateUTCProp.IsEmpty)
				{
					values.Add(-1, PropertyValueCreation.CreateProperty(props.CompletionDateUTCProp.ID, MFDataType.MFDatatypeDate, now));
				}
				if (!(props.CompletionTimeProp is null) && !props.CompletionTimeProp.IsEmpty)
				{
					values.Add(-1, PropertyValueCreation.CreateProperty(props.CompletionTimeProp.ID, MFDataType.MFDatatypeTime, now.ToLocalTime()));
				}
				if (!(props.CompletionTimeUTCProp is null) && !props.CompletionTimeUTCProp.IsEmpty)
				{
					values.Add(-1, PropertyValueCreation.CreateProperty(props.CompletionTimeUTCProp.ID, MFDataType.MFDatatypeTime, now));
				}
				if (!(props.CompletionTimestampProp is null) && !props.CompletionTimestampProp.IsEmpty)
				{
					values.Add(-1, PropertyValueCreation.CreateProperty(props.CompletionTimestampProp.ID, MFDataType.MFDatatypeTimestamp, now));
				}
				int completionObjId = vault.ObjectOperations.CreateNewObjectExQuick((int)Config.VaultStructure.AssignmentCompletionObjType, values);

				// CreateNewObjectExQuick returns only the new ID; version 1 is the version a newly
				// created object starts at.
				return new ObjVerEx(vault, Config.VaultStructure.AssignmentCompletionObjType.ID, completionObjId, 1);
			}
			catch (Exception ex)
			{
				throw new Exception("Error creating completion object.", ex);
			}
		}

		/// <summary>
		/// Builds "class name - %PROPERTY_0% - account name", where the placeholder stands for
		/// property 0 and is expanded later on the assignment. Each part that cannot be looked up
		/// is silently left out; if both fail, only "%PROPERTY_0%" remains.
		/// </summary>
		private string GetNameTemplate(ObjVerEx assignment, int user)
		{
			string nameTemplate = "%PROPERTY_0%";

			try
			{
				var completionClass = assignment.Vault.ClassOperations.GetObjectClass(Config.VaultStructure.AssignmentCompletionClass.ID);
				nameTemplate = completionClass.Name + " - " + nameTemplate;
			}
			catch (Exception) { }

			try
			{
				var userAccount = assignment.Vault.UserOperations.GetLoginAccountOfUser(user);
				nameTemplate = nameTemplate + " - " + userAccount.AccountName;
			}
			catch (Exception) { }

			return nameTemplate;
		}
	}

}
