/*
 * Wires several modules into the vault application and routes vault events to them. Each module
 * has initialize, update and validate entry points that run through the Enrich and TryEnrich
 * helpers. These helpers push the module's key, name and event id into the NLog scope for the
 * length of the call and remove them afterwards. The event handlers share one gate sequence:
 * object present, React passes, module present. They then forward the permanent vault, the
 * module's section of Configuration, the object, the user id, the transaction's display value and
 * the event type. Update and validate calls log exceptions as warnings and swallow them, while
 * initialize calls use the plain Enrich and let exceptions escape.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.Modules.ExcelWriter;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions;
using Fenleno.ExtensionKit.Modules.ExtensionMethods;
using Fenleno.ExtensionKit.Modules.Reporting;
using Fenleno.ExtensionKit.VAF.Orchestrator;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.ExtensionMethods;

namespace Fenleno.ExtensionKit.VAF
{
    public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
    {
        /// <summary>
        /// The gates run in this order: React, module present and enabled, object present, rules
        /// configured; a failing gate returns without touching the vault. Unlike the other handlers
        /// here, React is checked before the object null check, so it also runs for events with no
        /// object version.
        /// </summary>
        private void ExcelWriterEventHandler(EventHandlerEnvironment env)
        {
            if (!React(env))
            {
                return;
            }

            if (ExcelWriterModule == null || !ExcelWriterModule.Enabled)
            {
                return;
            }

            if (env?.ObjVerEx == null)
            {
                return;
            }

            // ToList evaluates the configured rules once, so the emptiness check and the module
            // handler work on the same list; a null result from GetConfiguredRules is treated like
            // an empty one.
            var rules = ExcelWriterModule.GetConfiguredRules(env.ObjVerEx)?.ToList();

            if (rules == null || !rules.Any())
            {
                return;
            }

            // This runs only when at least one rule applies, and always before the module handler;
            // if Vault or ObjectFileOperations is null, the null-conditional chain skips the call
            // without error.
            env.Vault?.ObjectFileOperations?.UpdateMetadataInFile(env.ObjVer, -1, false);

            // A null Configuration passes null as the module settings; the transaction is passed
            // as its display text, or null when there is no current transaction.
            ExcelWriterModule.EventHandler(PermanentVault, Configuration?.ExcelWriter, rules, env.ObjVerEx, env.CurrentUserID, env.CurrentTransactionID?.DisplayValue, env.EventType);
        }

        /// <summary>
        /// This uses the generic Enrich with no module, so the log scope holds an empty ModuleKey
        /// and ModuleName and EventId 8000; whatever CreateExtendedPermissionsModule returns is
        /// discarded here.
        /// </summary>
        public void InitializeExtendedPermissionsModule()
        {
            Enrich<ExtendedPermissionsModule>(null, CreateExtendedPermissionsModule);
        }

        /// <summary>
        /// Any exception from the lambda, including a NullReferenceException when old, new or the
        /// module is null, is logged as a warning and not rethrown, so the caller keeps running
        /// after a failed update.
        /// </summary>
        public void UpdateExtendedPermissionsModule(Config.Configuration old, Config.Configuration @new)
        {
            TryEnrich(ExtendedPermissionsModule, () => ExtendedPermissionsModule.OnConfigUpdate(PermanentVault, old.ExtendedPermissions, @new.ExtendedPermissions,
                                                                                        @new.Environments), "There was an error updating module configuration.");
        }

        /// <summary>
        /// On any exception this returns null rather than an empty sequence, because
        /// TryEnrich&lt;T&gt; yields default(T); code that enumerates the findings must allow for
        /// null.
        /// </summary>
        public IEnumerable<ValidationFinding> ValidateExtendedPermissionsModule(Config.Configuration config)
        {
            return TryEnrich(ExtendedPermissionsModule, () => ExtendedPermissionsModule.Validate(config.ExtendedPermissions), "There was an error validating module configuration.");
        }

        /// <summary>
        /// Registered on each listed After permission and role event; env.EventType is forwarded so
        /// the module can tell these events apart.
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
        {
            // The loop body runs exactly once and each return leaves the method; checking the
            // object first means React is never called for events without an object version.
            do
            {
                if (env?.ObjVerEx == null)
                {
                    return;
                }

                if (!React(env))
                {
                    return;
                }

                if (ExtendedPermissionsModule == null)
                {
                    return;
                }

                ExtendedPermissionsModule.EventHandler(PermanentVault, Configuration?.ExtendedPermissions,
                                            env.ObjVerEx, env.CurrentUserID, env.CurrentTransactionID?.DisplayValue, env.EventType);
            } while (false);
        }

        /// <summary>
        /// Same pattern as the other initializers: no module is given for the log scope, and the
        /// result of the create method is not kept.
        /// </summary>
        public void InitializeExtendedReportingModule()
        {
            Enrich<ExtendedReportingModule>(null, CreateExtendedReportingModule);
        }

        /// <summary>
        /// Exceptions, including those from a null old or new configuration, are logged as warnings
        /// and swallowed.
        /// </summary>
        public void UpdateExtendedReportingModule(Config.Configuration old, Config.Configuration @new)
        {
            TryEnrich(ExtendedReportingModule, () => ExtendedReportingModule.OnConfigUpdate(PermanentVault, old.ExtendedReporting, @new.ExtendedReporting, @new.Environments), "There was an error updating module configuration.");
        }

        public IEnumerable<ValidationFinding> ValidateExtendedReportingModule(Config.Configuration config)
        {
            // Returns null, not an empty sequence, when validation throws.
            return TryEnrich(ExtendedReportingModule, () => ExtendedReportingModule.Validate(config.ExtendedReporting), "There was an error validating module configuration.");
        }

        /// <summary>
        /// This method is private and has no EventHandler attributes, so only code in this class
        /// can route events here; its gate order matches the public handlers.
        /// </summary>
        private void ExtendedReportingEventHandler(EventHandlerEnvironment env)
        {
            do
            {
                if (env?.ObjVerEx == null)
                {
                    return;
                }

                if (!React(env))
                {
                    return;
                }

                if (ExtendedReportingModule == null)
                {
                    return;
                }

                ExtendedReportingModule.EventHandler(PermanentVault, Configuration?.ExtendedReporting,
                                            env.ObjVerEx, env.CurrentUserID, env.CurrentTransactionID?.DisplayValue, env.EventType);
            } while (false);
        }

        public void InitializeExtensionMethodsModule()
        {
            Enrich<ExtensionMethodsModule>(null, CreateExtensionMethodsModule);
        }

        public void UpdateExtensionMethodsModule(Config.Configuration old, Config.Configuration @new)
        {
            // Passes the whole old and new configurations to
            // ExtensionMethodsModule_OnConfigUpdate, not just the module sections as the other
            // update methods do; failures are logged and swallowed.
            TryEnrich(ExtensionMethodsModule, () => ExtensionMethodsModule_OnConfigUpdate(old, @new), "There was an error updating module configuration.");
        }

        public IEnumerable<ValidationFinding> ValidateExtensionMethodsModule(Config.Configuration config)
        {
            return TryEnrich(ExtensionMethodsModule, () => ExtensionMethodsModule.Validate(config.ExtensionMethods), "There was an error validating module configuration.");
        }

        /// <summary>
        /// Registered for both the Before and After finalize events of create, check-in and delete,
        /// plus After check-out and After undo check-out, so one object change can reach the module
        /// more than once.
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
        {
            do
            {
                if (env?.ObjVerEx == null)
                {
                    return;
                }

                if (!React(env))
                {
                    return;
                }

                if (ExtensionMethodsModule == null)
                {
                    return;
                }

                ExtensionMethodsModule.EventHandler(PermanentVault, Configuration?.ExtensionMethods,
                                            env.ObjVerEx, env.CurrentUserID, env.CurrentTransactionID?.DisplayValue, env.EventType);
            } while (false);
        }

        /// <summary>
        /// Defines the event log ID for the application.
        /// </summary>
        public ushort EventLogId => 8000;

        /// <summary>
        /// The event log source is the application name taken from the VAF ApplicationDefinition.
        /// </summary>
        public string EventLogSource => MFiles.VAF.Common.ApplicationDefinition.Name;

        /// <summary>
        /// Tries to <see cref="Enrich(Module.Modules.IEKModule, Action)"/>, and if fails, warns - but then still completes whatever area was being executed anyway.
        /// </summary>
        public void TryEnrich(Module.Modules.IEKModule module, Action action, string actionErrorMessage)
        {
            // The three using blocks push the scope properties and dispose them in reverse order,
            // so the scope returns to its earlier values even when the action throws. A null
            // module gives an empty key and name, and both a null module and a null EventId fall
            // back to EventLogId, 8000.
            using (NLog.ScopeContext.PushProperty("ModuleKey", module?.Key ?? ""))
            using (NLog.ScopeContext.PushProperty("ModuleName", module?.Name ?? ""))
            using (NLog.ScopeContext.PushProperty("EventId", module?.EventId ?? EventLogId))
            {
                try
                {
                    action?.Invoke();
                }
                catch (Exception ex)
                {
                    // The exception is logged with the caller's message and not rethrown; a null
                    // action does nothing and logs nothing.
                    logger.Warn(ex, actionErrorMessage);
                }
            }
        }

        /// <summary>
        /// Enriches the logger data, executes the action, and then realigns to whatever state it was in before the action ran
        /// </summary>
        public void Enrich(Module.Modules.IEKModule module, Action action)
        {
            using (NLog.ScopeContext.PushProperty("ModuleKey", module?.Key ?? ""))
            using (NLog.ScopeContext.PushProperty("ModuleName", module?.Name ?? ""))
            using (NLog.ScopeContext.PushProperty("EventId", module?.EventId ?? EventLogId))
            {
                // There is no catch here: if the action throws, the using blocks remove the scope
                // properties and the exception then reaches the caller.
                action?.Invoke();
            }
        }

        /// <summary>
        /// Tries to <see cref="Enrich{T}(Module.Modules.IEKModule, Func{T})"/>, and if fails, warns - but then still completes whatever area was being executed anyway.
        /// </summary>
        public T TryEnrich<T>(Module.Modules.IEKModule module, Func<T> action, string actionErrorMessage)
        {
            // For example, ValidateExtendedReportingModule calls this with T as
            // IEnumerable<ValidationFinding>; if Validate throws, a warning is logged and null is
            // returned.
            var result = default(T);
            using (NLog.ScopeContext.PushProperty("ModuleKey", module?.Key ?? ""))
            using (NLog.ScopeContext.PushProperty("ModuleName", module?.Name ?? ""))
            using (NLog.ScopeContext.PushProperty("EventId", module?.EventId ?? EventLogId))
            {
                try
                {
                    // A null action returns default(T) without logging anything.
                    result = action != null ? action() : default;
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, actionErrorMessage);
                    result = default;
                }
            }

            return result;
        }

        /// <summary>
        /// enriches the logger data, executes the action, and then realigns to whatever state it was in before the action ran
        /// </summary>
        public T Enrich<T>(Module.Modules.IEKModule module, Func<T> action)
        {
            var result = default(T);
            using (NLog.ScopeContext.PushProperty("ModuleKey", module?.Key ?? ""))
            using (NLog.ScopeContext.PushProperty("ModuleName", module?.Name ?? ""))
            using (NLog.ScopeContext.PushProperty("EventId", module?.EventId ?? EventLogId))
            {
                // A null action yields default(T); an exception from the action reaches the caller
                // after the scope properties are removed.
                result = action != null ? action() : default;
            }
            return result;
        }

        /// <summary>
        /// Like the other initializers, this runs with an empty module scope and EventId 8000, and
        /// the value returned by CreateOrchestratorModule is not kept.
        /// </summary>
        public void InitializeOrchestratorModule()
        {
            Enrich<OrchestratorModule>(null, CreateOrchestratorModule);
        }
    }
}
