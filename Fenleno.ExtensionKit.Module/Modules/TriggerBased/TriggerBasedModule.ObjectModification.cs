using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.VAF.Helpers.Extensions;
using MFilesAPI.Extensions;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased;
public abstract partial class TriggerBasedModule<C, G, R, A> : BaseModule<C, A>, ITriggerBasedModule
    where C: TriggerBasedModuleConfig<G, R, A> where G: RuleGroup<R> where R: TriggerBasedRule where A: AdvancedModuleSettings, new()
{
    #region Methods

    /// <summary>
    /// Modifies an object.
    /// </summary>
    /// <param name="rule">The rule used to modify the object.</param>
    /// <param name="obj">The object to modify.</param>
    /// <param name="currUser">The ID of the user who currently modifies the object.</param>
    /// <param name="update">The description of the object update.</param>
    /// <param name="checkout">Indicates whether the object should be checked out while modifying it.</param>
    private static void ModifyObject(TriggerBasedRule rule, ObjVerEx obj, int currUser, ObjectForUpdate update, bool checkout)
    {
        if (checkout)
        {
            // Checkout happens before any change so that every property and file edit lands on the
            // same checked-out version.
            obj.BeginRequireCheckedOut(-1);
            Log.Trace("Checked out object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
        }

        var updatedProperties = update.UpdatedProperties;

        Log.Trace("The following properties will be updated on object {Obj}, version {ObjVer}: {ModifiedProperties}.", obj.TryGetObjIDString(), obj.TryGetObjVerString(), updatedProperties.Select(p => $"{p?.PropertyDef}={p?.TypedValue?.DisplayValue}"));

        foreach (var p in updatedProperties)
        {
            obj.SetProperty(p);
        }

        var removedProperties = update.RemovedProperties;

        Log.Trace("The following properties will be removed from object {Obj}, version {ObjVer}: {DeletedProperties}.", obj.TryGetObjIDString(), obj.TryGetObjVerString(), removedProperties.Select(p => p?.PropertyDef));

        foreach (var p in removedProperties)
        {
            // Null entries in the removal list are skipped instead of throwing.
            if (p != null)
                obj.RemoveProperty(p.PropertyDef);
        }

        var filesForUpdate = update.FilesForUpdate;

        Log.Trace("The following files will be updated on object {Obj}, version {ObjVer}: {ModifiedFiles}.", obj.TryGetObjIDString(), obj.TryGetObjVerString(), filesForUpdate.Select(f => f.CurrentFile.Title));

        foreach (var f in filesForUpdate)
        {
            ReplaceFileContent(obj, f);
        }

        var filesToAdd = update.FilesToAdd;

        Log.Trace("The following files will be added to object {Obj}, version {ObjVer}: {NewFiles}.", obj.TryGetObjIDString(), obj.TryGetObjVerString(), filesToAdd.Select(f => f.Title));

        foreach (var f in filesToAdd)
        {
            obj.Vault.ObjectFileOperations.AddFile(obj.ObjVer, obj.Vault, f.Title, f.Extension, f.File);
        }

        // Runs after file replacements and additions, so the file count it checks already includes
        // every file added by this update.
        ConvertToSfd(obj, update);

        // Properties are saved before the ACL change and the file-metadata update, so both of
        // those act on a version that already holds the new metadata.
        obj.SaveProperties();

        var updatedAcl = update.UpdatedAcl;

        // Permissions change only when a complete ACL is supplied; a missing update or a null ACL
        // leaves the permissions as they are.
        if (updatedAcl?.Acl != null)
        {
            Log.Trace("The following ACL will be set on object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
            obj.Vault.ObjectOperations.ChangePermissionsToACL(obj.ObjVer, updatedAcl.Acl, updatedAcl.AllVersions);
        }

        // Update metadata in files if enabled.
        if (rule.UpdateMetadataInFiles)
            obj.Vault.ObjectFileOperations.UpdateMetadataInFile(obj.ObjVer);

        // Set user who modified the object.
        SetModifiedBy(rule, obj, currUser);

        // Update object title.
        obj.TrySetLabel();

        // Check the object in (and save the changes).
        obj.EndRequireCheckedOut(checkout);

        // The check-in trace is written only when this method did the checkout itself; otherwise
        // the object stays checked out for the caller.
        if (checkout)
            Log.Trace("Checked in object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
    }

    /// <summary>
    /// Converts an object into a SFD (single file document).
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <param name="update">The description of the object update.</param>
    private static void ConvertToSfd(ObjVerEx obj, ObjectForUpdate update)
    {
        // Only objects of the built-in document type are marked; any other object type is left
        // unchanged even when SFD is requested.
        if (update.SFD && obj.Type == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument)
        {
            var files = obj.Vault.ObjectFileOperations.GetFiles(obj.ObjVer)?.Cast<ObjectFile>().ToList();

            if (files == null) files = new List<ObjectFile>();

            // If there is only one file linked to the object, mark the object as a single-file document.
            if (files.Count == 1) obj.SaveProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject, MFDataType.MFDatatypeBoolean, true);
        }
    }

    /// <summary>
    /// Substitutes the content of a file with another.
    /// </summary>
    /// <param name="obj">The object whose file content will be replaced.</param>
    /// <param name="file">The file to use to substitute the file content.</param>
    private static void ReplaceFileContent(ObjVerEx obj, ObjectFileForUpdate file)
    {
        var files = obj.GetFilesFromObject();

        if (files.Any())
            files.FirstOrDefault(m => m?.Title == file.CurrentFile.Title && m?.Extension == file.CurrentFile.Extension).ReplaceFileContent(obj.Vault, file.UpdatedFile, 81920);
    }

    /// <summary>
    /// Sets the user who modified an object.
    /// </summary>
    /// <param name="rule">The rule used to modify the object.</param>
    /// <param name="obj">The object.</param>
    /// <param name="currUser">The ID of the user who currently modifies the object.</param>
    private static void SetModifiedBy(TriggerBasedRule rule, ObjVerEx obj, int currUser)
    {
        if (rule.ActAsUser?.Type != null)
        {
            var user = rule.ActAsUser?.GetUser(obj);

            if (user != null)
                obj.Vault.ObjectPropertyOperations.SetLastModificationInfoAdmin(obj.ObjVer, true, user.Value, false, user.Value);
        }

        // When the rule names an impersonation type other than None (standard impersonation), only
        // the impersonated user is recorded. With no type, or with None, the current user is also
        // applied, but only when the ID is positive.
        if (rule.ActAsUser?.Type == null || rule.ActAsUser.Type == ImpersonationType.None)
        {
            if (currUser > 0)
                obj.TrySetModifiedBy(currUser);
        }
    }
    
    #endregion Methods

    #region  Commands
    
    /// <summary>
    /// Creates the Execute RunOnce rules command.
    /// </summary>
    /// <returns>The Execute RunOnce rules command.</returns>
    private CustomDomainCommand ExecuteRunOnceCommand()
    {
        return new CustomDomainCommand
        {
            ID = Common.Constants.TaskQueues.RunOnce.TaskType + Key + "Cmd",
            DisplayName = "Execute RunOnce rules",
            Blocking = false,
            ConfirmMessage = "Are you sure?",
            Execute = RunOnceTask_StartHandler
        };
    }

    /// <summary>
    /// Creates the Stop RunOnce rules command.
    /// </summary>
    /// <returns>The Stop RunOnce rules command.</returns>
    private CustomDomainCommand StopRunOnceCommand()
    {
        return new CustomDomainCommand
        {
            ID = "StopRunOnce" + Key + "Cmd",
            DisplayName = "Stop RunOnce rules",
            Blocking = false,
            ConfirmMessage = "Are you sure?",
            Execute = RunOnceTask_StopHandler
        };
    }

    /// <summary>
    /// Gets a list of RunOnce tasks.
    /// </summary>
    /// <param name="states">The states of the tasks to search.</param>
    /// <returns>The list of RunOnce tasks</returns>
    private IEnumerable<TaskInfo<RunOnceTaskDirective>> GetRunOnceTasks(params MFTaskState[] states)
    {
        var query = new TaskQuery();

        // The filter combines state, task type and queue, so it returns only RunOnce tasks in the
        // requested states and not other tasks in the queue.
        query.TaskState(states);
        query.TaskType(Common.Constants.TaskQueues.RunOnce.TaskType);
        query.Queue(Common.Constants.TaskQueues.RunOnce.TaskQueueId);

        var tasks = query.FindTasks<RunOnceTaskDirective>(TaskManager);

        // A null result from the query becomes null here, not an empty sequence, so callers must
        // handle null.
        return tasks?.Where(IsRunOnceTask);
    }
    #endregion Commands

    #region Rules execution

    /// <summary>
    /// Specifies whether the rule execution is canceled.
    /// </summary>
    /// <param name="rule">The rule.</param>
    /// <param name="cancelFunction">The user-specified function indicating whether the rule execution is canceled.</param>
    /// <returns><c>true</c> if the rule execution is canceled; otherwise, <c>false</c>.</returns>
    protected bool IsCanceled(R rule, Func<R, bool> cancelFunction = null)
    {
        // The scope properties are pushed before the null check, so the cancellation log entry
        // carries the rule name and its BusinessCritical flag. A null rule pushes null values.
        using var rulesScope = NLog.ScopeContext.PushProperty("Rules", new[] { rule?.Name });
        using var businessCriticalScope = NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);
        // With no rule or no cancel function the execution is treated as not cancelled.
        if (rule == null || cancelFunction == null)
            return false;

        var res = cancelFunction(rule);

        // A log entry is written only for a cancellation, not for every check.
        if (res)
            Log.Info("Execution canceled by user.");

        return res;
    }
    #endregion Rules execution
}
