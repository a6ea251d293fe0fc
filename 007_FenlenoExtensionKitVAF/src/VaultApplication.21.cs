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

        protected override IEnumerable<ValidationFinding> Validate(Config.Configuration configuration)
        {
            // Only the Validator section of the configuration is checked. With no validator module
            // the result is null rather than an empty list of findings.
            return ValidatorModule?.Validate(configuration?.Validator);
        }

        /// <summary>
        /// Only the assignments module is told about settings changes. Every section is read with
        /// ?., so a missing old or new configuration reaches the module as null rather than
        /// throwing.
        /// </summary>
        protected override void OnConfigUpdate(Vault vault, Config.Configuration configuration, Config.Configuration oldConfiguration)
        {
            // PermanentVault is passed instead of the vault argument, so the module works against
            // the application's own vault reference. The old Environments section goes with the
            // old assignments settings, so the module compares new settings against the
            // environment they were written for.
            AssignmentsModule?.OnConfigUpdate(
                PermanentVault, 
                configuration?.ExtendedAssignments, 
                oldConfiguration?.ExtendedAssignments,
                oldConfiguration?.Environments
            );
        }

        #region Event handlers

        /// <summary>
        /// Every handler uses ?. on its module, so an event whose module is not set up is dropped
        /// silently.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckOutFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChanges)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterUndoCheckOutFinalize)]
        public void AssignmentsEventHandler(EventHandlerEnvironment env)
            => AssignmentsModule?.HandleEventRuleset(env);
        /// <summary>
        /// AfterCheckInChangesFinalize also reaches AssignmentsEventHandler above, so the
        /// assignments module sees this event twice: once for the event ruleset and once here for
        /// the after-check-in timed job ruleset. Merging the two handlers would drop one of the two
        /// passes.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize)]
        public void AssignmentsEventHandlerAfterCheckin(EventHandlerEnvironment env)
            => AssignmentsModule?.HandleAfterCheckinTimedJobRuleset(env);
        /// <summary>
        /// One handler serves the state actions, the virtual template events and object creation.
        /// The rule filter keeps only rules whose ObjectMatches accepts env.ObjVerEx, so rules for
        /// other objects are skipped whatever the trigger.
        /// </summary>
        [StateAction("ExtendedObjectTemplates", typeof(Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates.Config.ExtendedObjectTemplatesRule))]
        [StateAction("EOT", typeof(Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates.Config.ExtendedObjectTemplatesRule))]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerPropertyDef, Class = "MFBuiltInPropertyDefVirtualTemplate", Event = "VirtualTemplateCreateObjectByDistributionInstance")]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerObjectDef, Class = "MFBuiltInObjectTypeVirtualTemplate", Event = "VirtualTemplateCreateObjectByDistributionInstance")]
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)]
        public void ExtendedObjectTemplatesEventHandler(EventHandlerEnvironment env)
            => ExtendedObjectTemplatesModule?.HandleEventRuleset(env, rule => rule.ObjectMatches(env.ObjVerEx));
        /// <summary>
        /// These are all After permission and role queries, so the module can only adjust results
        /// the vault has already worked out.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterGetAccessoryRoles)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterGetEffectiveObjectPermissions)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterGetGlobalUserPermissions)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterGetObjectTypeRightStatus)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterGetPowerUserPermissions)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterGetProjectAccessControlList)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterGetProjectRoleDescription)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterGetProjectUserRoles)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterGetUserRoleDescription)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterGetUserRolePrincipals)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterGetUserRoles)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterIsUserGroupExcludedFromProjectRole)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterIsUserGroupMemberOfProjectRole)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterIsUserGroupUsedInProjectRole)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterIsUserGroupUsedInUserRole)]
        public void ExtendedPermissionsEventHandler(EventHandlerEnvironment env)
            => ExtendedPermissionsModule?.HandleEventRuleset(env);
        /// <summary>
        /// This handler is the only one of the three that also takes BeforeCheckInChangesFinalize,
        /// and it shares the delete events with the orchestrator below.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckOutFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChanges)]
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterUndoCheckOutFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeDeleteFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterDeleteFinalize)]
        public void ExtensionMethodsEventHandler(EventHandlerEnvironment env)
            => ExtensionMethodsModule?.HandleEventRuleset(env);
        /// <summary>
        /// Besides the object events, file adds and removes, destroy and associated object
        /// insertion also go to the orchestrator.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckOutFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChanges)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterUndoCheckOutFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeDeleteFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterDeleteFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeAddFileFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeRemoveFileFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterDestroy)]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerAssociatedObjectVersionsInsertFinalize)]
        public void OrchestratorEventHandler(EventHandlerEnvironment env)
            => OrchestratorModule?.HandleEventRuleset(env);
        /// <summary>
        /// Copying runs before and after creation but only before check-in finalizes, so copied
        /// values are in place before the new version is saved.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize)]
        public void CopyPropertiesEventHandler(EventHandlerEnvironment env)
            => PropertyOperationsModule?.PerformCopyOperations(env);
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerObjectTypeOnChange, Class = "MFBuiltInObjectTypeDocument", Event = "Change")]
        public void CalculatePropertiesOnChangeCreateEventHandler(EventHandlerEnvironment env)
            => PropertyCalculationsModule?.HandleEventRuleset(env);
        /// <summary>
        /// The second argument is true here but not in the on-change handler above, so creation and
        /// change of documents reach the same ruleset with different modes.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerObjectTypeOnCreate, Class = "MFBuiltInObjectTypeDocument", Event = "Create")]
        public void CalculatePropertiesOnChangeCreateSavedQueriesEventHandler(EventHandlerEnvironment env)
            => PropertyCalculationsModule?.HandleEventRuleset(env, true);
        /// <summary>
        /// Delete and destroy use the same true flag as creation. This handler only reacts to
        /// document objects, as given by the Class filter.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerObjectTypeOnDestroy, Class = "MFBuiltInObjectTypeDocument", Event = "AfterDestroy")]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerObjectTypeOnDelete, Class = "MFBuiltInObjectTypeDocument", Event = "AfterDelete")]
        public void CalculatePropertiesOnDeleteDestroyEventHandler(EventHandlerEnvironment env)
            => PropertyCalculationsModule?.HandleEventRuleset(env, true);
        /// <summary>
        /// File and folder additions are listed along with the object events, so macro properties
        /// are worked out again when content is added and not only when metadata changes.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckOutFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterAddFile)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterAddShortcutFile)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterAddFolder)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterAddReferencedFolder)]
        public void MacroPropertiesEventHandler(EventHandlerEnvironment env)
            => PropertyCalculationsModule?.HandleMacroEventRuleset(env);
        /// <summary>
        /// The document Create event overlaps AfterCreateNewObjectFinalize, so a new document can
        /// reach the auto-numbering ruleset more than once. The ruleset has to cope with being
        /// called again for the same object.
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
            => AutoNumberingPropertiesModule?.HandleEventRuleset(env);
        /// <summary>
        /// Versioning listens to reads and writes of the class and version properties and to the
        /// versioning-required check, so its rules take part whenever those values are read or set,
        /// not only on saves.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterIsVersioningRequired)]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerPropertyDefSetRegularOrNameOrTitlePropertyValue, Class = "MFBuiltInPropertyDefClassType", Event = "SetRegularOrNameOrTitlePropertyValue")]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerPropertyDefSetRegularOrNameOrTitlePropertyValue, Class = "MFBuiltInPropertyDefVersion", Event = "SetRegularOrNameOrTitlePropertyValue")]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerPropertyDefGetRegularOrNameOrTitlePropertyValue, Class = "MFBuiltInPropertyDefClassType", Event = "GetRegularOrNameOrTitlePropertyValue")]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerPropertyDefGetRegularOrNameOrTitlePropertyValue, Class = "MFBuiltInPropertyDefVersion", Event = "GetRegularOrNameOrTitlePropertyValue")]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerObjectFileAddNewFileFromExplorer, Class = "MFBuiltInObjectTypeDocument", Event = "AddNewFileFromExplorer")]
        public void VersioningEventHandler(EventHandlerEnvironment env)
            => VersioningModule?.HandleEventRuleset(env);

        #endregion

        #endregion
    }
}
