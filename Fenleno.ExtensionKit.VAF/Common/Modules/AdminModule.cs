using MFiles.VAF;
using MFiles.VAF.Common;
using MFilesAPI;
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
/// <typeparam name="T">The configuration class for the module.</typeparam>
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
public abstract class AdminModule<T> : BaseModule<T> where T : EKModuleConfig
{
    /// <summary>
    /// Shared administrator connection, created lazily by VaultAdmin and replaced on heartbeat
    /// failure or admin configuration change.
    /// </summary>
    protected Vault vaultAdmin;

    /// <summary>
    /// Gets a vault connection as admin.
    /// </summary>
    public Vault VaultAdmin(Vault vault)
    {
        // Logs in only on first use. Later calls return the cached connection even if it has since
        // dropped; HeartbeatVaultAdmin is what reconnects.
        vaultAdmin ??= vault.LoginAsAdmin(AdminConfig);
        return vaultAdmin;
    }

    /// <summary>
    /// Checks if the vault as admin connection is open.
    /// If not, opens it.
    /// </summary>
    public void HeartbeatVaultAdmin(Vault vault)
    {
        // If no connection has been opened yet, vaultAdmin is null and the call throws, which
        // leads to a fresh login below.
        try
        {
            vaultAdmin.TestConnectionToVault();
        }
        catch (Exception)
        {
            // A failure of this login is not caught and propagates to the caller.
            vaultAdmin = vault.LoginAsAdmin(AdminConfig);
        }
    }

    public AdminConfig AdminConfig { get; set; }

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
    public AdminModule(ushort eventId, string name, string prettyName, string description, IApplicationLicense license, T config, AdminConfig adminConfig)
        : base(eventId, name, prettyName, description, license, config)
    {
        AdminConfig = adminConfig;
    }

    /// <summary>Called when the module configuration is updated.</summary>
    /// <param name="vault">M-Files vault with which the configuration was updated.</param>
    /// <param name="old">Previous configuration.</param>
    /// <param name="new">New configuration.</param>
    /// <remarks>This event is triggered even if the configuration has not been updated, 
    /// because it is also called to initialize a newly-created configuration. In this case,
    /// <paramref name="old"/> and <paramref name="new"/> will be the same object.</remarks>
    public void OnConfigUpdate(Vault vault, T old, T @new, AdminConfig oldAdmin, AdminConfig newAdmin)
    {
        // Admin settings are applied before the module configuration, so OnConfigUpdate overrides
        // can already use the new admin connection.
        OnAdminConfigUpdate(vault, oldAdmin, newAdmin);
        OnConfigUpdate(vault, old, @new);
    }

    protected virtual void OnAdminConfigUpdate(Vault vault, AdminConfig old, AdminConfig @new)
    {
        // Reference comparison. On initialization old and new are the same object, so nothing is
        // logged out or reconnected.
        if (old == @new) return;

        try
        {
            // Logout errors are only logged, so a broken old session never blocks switching to the
            // new credentials.
            vaultAdmin?.LogOutSilent();
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Error logging out vault administrator.");
        }

        // Because there might be several eventhandlers active at the same time
        // admin config should be updated as fast as posible.
        AdminConfig = @new;

        // With the module disabled or credentials blank, the old connection stays logged out and
        // no new one is made. VaultAdmin will still try to reuse the logged-out session object.
        if (!Enabled || string.IsNullOrWhiteSpace(@new?.Username) || string.IsNullOrWhiteSpace(@new?.Password)) return;

        try
        {
            // A failed login is only logged and leaves vaultAdmin pointing at the logged-out
            // session.
            vaultAdmin = vault.LoginAsAdmin(@new);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Error connecting to vault as admin user {Username}.", @new?.Username);
        }
    }

    /// <summary>
    /// Gets a property def collection for given admin vault.
    /// </summary>
    public IEnumerable<PropertyDefAdmin> GetSimpleConcatenationPropDefs(Vault vault)
    {
        // Throws if the admin login fails, since VaultAdmin does not catch login errors.
        var propertyDefAdminOperations = VaultAdmin(vault).PropertyDefOperations;
        if (propertyDefAdminOperations is null) return null;

        var propertyDefAdminAll = propertyDefAdminOperations!.GetPropertyDefsAdmin();
        if (propertyDefAdminAll is null) return null;

        var propertyDefsAdmin = propertyDefAdminAll.Cast<PropertyDefAdmin>();
        if (propertyDefsAdmin is null) return null;

        // Only definitions whose automatic value is simple concatenation are returned. The query
        // is lazy and runs when enumerated.
        return propertyDefsAdmin.Where(pd => pd!.PropertyDef.AutomaticValueType == MFAutomaticValueType.MFSimpleConcatenation);
    }

    /// <summary>
    /// Wrapper that turns any exception from the conversion into a logged warning and false.
    /// </summary>
    public bool TryChangePropertyDefToCalculated(Vault vaultAdmin, PropertyDefAdmin propDefAdmin, string cvv)
    {
        try
        {
            ChangePropertyDefToCalculated(vaultAdmin, propDefAdmin, cvv);
            return true;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Error changing property definition type to 'Calculated With VB Script' for property {PropID},", propDefAdmin?.PropertyDef?.ID);
            return false;
        }
    }

    /// <summary>
    /// Mutates the passed PropertyDefAdmin in place before saving. If the update throws, the
    /// caller's object still holds the new type and code.
    /// </summary>
    public void ChangePropertyDefToCalculated(Vault vaultAdmin, PropertyDefAdmin propDefAdmin, string cvv)
    {
        // Change to automatic type.
        propDefAdmin!.PropertyDef!.AutomaticValueType = MFAutomaticValueType.MFCalculatedWithVBSScript;

        // Set Calculated Value option.
        propDefAdmin.AutomaticValue.CVVCode = cvv;

        // Also update value list to get rid of "invalid" setting.
        vaultAdmin.PropertyDefOperations.UpdatePropertyDefAdmin(propDefAdmin);

        Log.Information("Changed automatic type of property {PropID} ({PropName}) to 'Calculated With VB Script'.", propDefAdmin?.PropertyDef?.ID, propDefAdmin?.PropertyDef?.Name);
    }

    /// <summary>
    /// Wrapper that turns any exception from the conversion into a logged warning and false.
    /// </summary>
    public bool TryChangePropertyDefToNotAutomatic(Vault vaultAdmin, PropertyDefAdmin propDefAdmin)
    {
        try
        {
            ChangePropertyDefToNotAutomatic(vaultAdmin, propDefAdmin);
            return true;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Error changing property definition type to 'No Automatic Value' for property {PropID},", propDefAdmin?.PropertyDef?.ID);
            return false;
        }
    }

    /// <summary>
    /// Mutates the passed object in place like the calculated conversion. The code is cleared to an
    /// empty string, and the type is set to no automatic value.
    /// </summary>
    public void ChangePropertyDefToNotAutomatic(Vault vaultAdmin, PropertyDefAdmin propDefAdmin)
    {
        // Change to NONautomatic type.
        propDefAdmin!.PropertyDef!.AutomaticValueType = MFAutomaticValueType.MFNoAutomaticValue;

        // Clear Calculated Value option.
        propDefAdmin.AutomaticValue!.CVVCode = string.Empty;

        // Also update value list to get rid of "invalid" setting.
        vaultAdmin.PropertyDefOperations.UpdatePropertyDefAdmin(propDefAdmin);

        Log.Information("Changed automatic type of property {PropID} ({PropName}) to 'No Automatic Value'.", propDefAdmin?.PropertyDef?.ID, propDefAdmin?.PropertyDef?.Name);
    }

    /// <summary>
    /// Returns null instead of throwing when the admin login fails.
    /// </summary>
    protected Vault? TryGetVaultAdmin(Vault vault)
    {
        try
        {
            return VaultAdmin(vault);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
