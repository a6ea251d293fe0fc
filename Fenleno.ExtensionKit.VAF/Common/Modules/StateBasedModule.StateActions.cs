using MFiles.VAF;
using MFiles.VAF.Common;
using MFilesAPI;
using Serilog.Events;
using SerilogTimings;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Common.Config;
using Fenleno.VAF.Helpers.Config;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Modules;

/// <summary>
/// Base class for modules in the Extension Kit.
/// </summary>
/// <typeparam name="C">The configuration class for the module.</typeparam>
/// <param name="eventId">
/// A unique event ID for logging errors.
/// This ID must be different from all event IDs used by all other modules in the solution.
/// In order to keep the IDs unique, it is advisable to keep a list of event IDs in,
/// for example, a readme file or a text file in your vault application project.
/// </param>
/// <param name="name">Name of module. Written to event log, and some more.</param>
/// <param name="prettyName">Pretty name displayed in Configuration Panel in M-Files Admin.</param>
/// <param name="description">Description displayed in Configuration Panel in M-Files Admin.</param>
/// <param name="license">License for module. Note that you need to supply a valid license <a href="https://appsmarket.m-files.com/Info/Developers/LicensingPartners">Apps Market licensing partner</a>.</param>
/// <param name="config">Configuration for module.</param>
public abstract class StateBasedModule<C> : AdminModule<C> where C : StateBasedModuleConfig
{
    /// <summary>
    /// Gets an enumeration of state actions applicable for the given state.
    /// </summary>
    protected abstract IEnumerable<StateActionConfig> GetActions(int currentStateID);

    /// <summary>
    /// Executes an action.
    /// </summary>
    public abstract ObjVer RunAction(StateActionConfig action, ObjID objID, Vault vault);

    /// <summary>
    /// Base class for modules in the Extension Kit.
    /// </summary>
    /// <param name="eventId">
    /// A unique event ID for logging errors.
    /// This ID must be different from all event IDs used by all other modules in the solution.
    /// In order to keep the IDs unique, it is advisable to keep a list of event IDs in,
    /// for example, a readme file or a text file in your vault application project.
    /// </param>
    /// <param name="name">Name of module. Written to event log, and some more.</param>
    /// <param name="prettyName">Pretty name displayed in Configuration Panel in M-Files Admin.</param>
    /// <param name="description">Description displayed in Configuration Panel in M-Files Admin.</param>
    /// <param name="license">License for module. Note that you need to supply a valid license <a href="https://appsmarket.m-files.com/Info/Developers/LicensingPartners">Apps Market licensing partner</a>.</param>
    /// <param name="config">Configuration for module.</param>
    protected StateBasedModule(ushort eventId, string name, string prettyName, string description, IApplicationLicense license, C config, AdminConfig adminConfig)
        : base(eventId, name, prettyName, description, license, config, adminConfig)
    {
    }

    /// <summary>
    /// Gets the actions configured for the provided object state.
    /// </summary>
    public IEnumerable<StateActionConfig>? ConfiguredActions(ObjVerEx obj)
    {
        // Returns null rather than an empty sequence when the module is disabled, the object is
        // null or the object is not entering a state. Callers must treat null as "nothing to run".
        if (!Enabled || obj is null || !obj.IsEnteringState) return null;

        // Uses the object's current state, so actions are looked up only for the state being
        // entered.
        return GetActions(obj.State);
    }

    /// <summary>
    /// Executes the actions during an event handler.
    /// </summary>
    public void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<StateActionConfig>? actions, int currentStateID)
    {
        // The timing operation is disposed at the end of the method. A path that neither completes
        // nor cancels it is logged as abandoned.
        using var op = Operation
            .At(LogEventLevel.Debug)
            .Begin("Executing state actions for object {Obj} in state {State}.", obj?.UniqueObjectID(), currentStateID)
            .EnrichWith("ModuleName", Name);

        // Cancelling keeps a disabled module from writing a timing entry.
        if (!Enabled)
        {
            op.Cancel();
            return;
        }

        // An empty or null action list returns before Complete. The disposed operation then
        // records it as not completed.
        if (actions == null || !actions.Any()) return;

        // Any failing action stops the remaining actions in the loop, and the error is only
        // logged, so the event handler itself does not fail.
        try
        {
            // Execute all actions.
            foreach (var action in actions ?? Array.Empty<StateActionConfig>())
                RunAction(action, obj!.ObjID, obj.Vault);
        }
        catch (Exception ex)
        {
            // The template has one placeholder but two arguments are passed, so Name fills {Obj}.
            Log.Warning(ex, "Error on source object {Obj}.", Name, obj?.UniqueObjectID());
        }

        op.Complete();
    }

    /// <summary>
    /// Executes the actions in background thread.
    /// </summary>
    public void ExecuteInBackground(ObjID objID, Vault vault, IEnumerable<StateActionConfig> actions, int currentStateID)
    {
        // Same timing pattern as the event-handler path: Cancel when disabled, Complete only after
        // the try block.
        using var op = Operation
            .At(LogEventLevel.Debug)
            .Begin("Executing state actions for object {Obj} in state {State}.", objID?.UniqueObjectID(), currentStateID)
            .EnrichWith("ModuleName", Name);

        if (!Enabled)
        {
            op.Cancel();
            return;
        }

        // Enumerates actions more than once below, so a lazily built sequence is evaluated again
        // on each pass.
        if (actions == null || !actions.Any()) return;

        try
        {
            // Execute transactional actions (inside event handler).
            if (actions.Where(a => a.ActionExecutionType == ActionExecutionType.Transactional).Any())
            {
                // Reads the latest version without the background caller's stale ObjVer, because
                // the object may have changed since the state transition.
                var objVer = new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(objID, false, false));
                // The final argument is passed as -1 to the extension method input.
                var input = new StateBasedModuleExtMethodInput(objVer.ObjID.ID, objVer.ObjID.Type, currentStateID, -1);
                // Transactional actions are handed to a vault extension method named after the
                // module key plus "Actions", so they run inside a vault transaction rather than on
                // this thread.
                ExecuteExtMethod($"{Key}Actions", input, objVer.ObjID, objVer.Vault);
            }

            // Execute long running actions.
            foreach (var action in actions.Where(a => a.ActionExecutionType == ActionExecutionType.LongRunning))
                RunAction(action, objID, vault);
        }
        catch (Exception ex)
        {
            // As in the event-handler path, Name is bound to {Obj} and the object ID is left
            // unused by the template.
            Log.Warning(ex, "Error on source object {Obj}.", Name, objID?.UniqueObjectID());
        }

        op.Complete();
    }
}
