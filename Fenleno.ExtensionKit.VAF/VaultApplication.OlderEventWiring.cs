/*
 * Connects configuration validation, configuration updates and vault events to the application's
 * feature modules. Each method only forwards its inputs to a module held on the shared application
 * instance. The calls are null-conditional: if a module is absent the call is skipped, and if a
 * configuration is absent the module receives null sections. The auto-numbering handler reads the
 * current Configuration each time an event fires, so it always uses the rules in force at that
 * moment.
 */
#region Using Directives

#region Common

#region Modular

using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Extensions;
using Fenleno.VAF.Helpers.Core;

#endregion

using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Module.Modules.Updatable;
using Fenleno.ExtensionKit.Modules.Orchestrator;
using Fenleno.ExtensionKit.Modules.PropertyOperations;
using Fenleno.ExtensionKit.Modules.ExtendedAssignments;
using Fenleno.ExtensionKit.Modules.PropertyCalculations;
using Fenleno.ExtensionKit.Modules.EmailNotifications;
using Fenleno.ExtensionKit.Modules.DocumentProcessing;
using Fenleno.ExtensionKit.Modules.AutoStateTransition;
using Fenleno.ExtensionKit.Modules.AutoProperties;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties;
using Fenleno.ExtensionKit.Modules.ObjectCreator;

using Fenleno.ExtensionKit.Modules.Validator;
using Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions;
using Fenleno.ExtensionKit.Modules.SqlIntegration;
using Fenleno.ExtensionKit.Modules.ExtensionMethods;
using Fenleno.ExtensionKit.Modules.HttpIntegration;
using Fenleno.ExtensionKit.Modules.ExcelIntegration;
using Fenleno.ExtensionKit.Modules.ExcelWriter;
using Fenleno.ExtensionKit.Modules.WordIntegration;
using Fenleno.ExtensionKit.Modules.WordWriter;
using Fenleno.ExtensionKit.Modules.Reporting;
using Fenleno.ExtensionKit.Modules.Versioning;

using Fenleno.ExtensionKit.Modules.DataTransfer;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync;

#endregion

#region System Modules

using System;
using System.Collections.Generic;

using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Extensions;
using MFiles.VAF.Configuration;
using MFilesAPI;

#endregion

#endregion

namespace Fenleno.ExtensionKit.VAF
{
    public partial class VaultApplication : VaultApplicationWithScheduledRules<VAF.Config.Configuration>
    {
        #region Overriden methods

        /// <summary>
        /// Returns the validator module's findings for the Validator section. When ValidatorModule
        /// is null, the result is null rather than an empty sequence.
        /// </summary>
        protected IEnumerable<ValidationFinding> Validate(Config.Configuration configuration)
        {
            return ValidatorModule?.Validate(configuration?.Validator);
        }

        /// <summary>
        /// Only the extended assignments module reacts to a configuration change. It receives
        /// PermanentVault instead of the vault argument, the old and new ExtendedAssignments
        /// sections, and the Environments of the old configuration, not the new one. If either
        /// configuration is null, its sections arrive as null.
        /// </summary>
        protected void OnConfigUpdate(Vault vault, Config.Configuration configuration, Config.Configuration oldConfiguration)
        {
            AssignmentsModule?.OnConfigUpdate(
                PermanentVault, 
                oldConfiguration?.ExtendedAssignments,
                configuration?.ExtendedAssignments, 
                oldConfiguration?.Environments
            );
        }

        #region Event handlers

        /// <summary>
        /// Document creation goes to the same property calculation handler as document change (VaultApplication.ModuleLookup.cs).
        /// </summary>
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerObjectTypeOnCreate, Class = "MFBuiltInObjectTypeDocument", Event = "Create")]
        public void CalculatePropertiesOnChangeCreateSavedQueriesEventHandler(EventHandlerEnvironment env)
            => CalculatePropertiesOnChangeCreateEventHandler(env);
        /// <summary>
        /// Auto-numbering runs after object creation, check-in, check-out, undo check-out, added
        /// files, shortcut files, folders and referenced folders, and on document creation. Each
        /// time, it numbers the event's object version and passes the acting user's ID. A null
        /// Configuration passes null rules, and a null module skips the call. Creating a document
        /// fires both this handler and the property calculation handler above.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckOutFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterAddFile)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterAddShortcutFile)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterAddFolder)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterAddReferencedFolder)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterUndoCheckOut)]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerObjectTypeOnCreate, Class = "MFBuiltInObjectTypeDocument", Event = "Create")]
        public void AutoNumPropertiesEventHandler(EventHandlerEnvironment env)
            => AutoNumberingPropertiesModule?.Execute(env.ObjVerEx, Configuration?.AutoNumberingProperties?.Rules, env.CurrentUserID);

        #endregion

        #endregion
    }
}
