/*
 * Connects vault events, module setup and the admin dashboard for the Excel integration, Excel
 * writer and automatic state transition modules. The event handlers run a chain of early-return
 * checks (React, module present, usable object data) before handing the object version and event
 * details to the module. The initialize, update and validate members route module work through
 * Enrich or TryEnrich and pass TryEnrich an error message. GetDashboardContent builds a status
 * page from the modules not marked Unavailable, and GetCommands joins base, module and refresh
 * commands.
 */
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.DataStructures;
using MFiles.VAF.Configuration.Domain.Dashboards;
using MFiles.VAF.Core;
using MFiles.VAF.Extensions;
using MFiles.VAF.MultiserverMode;
using MFilesAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using NLog;
using Fenleno.ExtensionKit.Common.Email;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.Module;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Modules.Activation;
using Fenleno.ExtensionKit.Modules.AsynchronousOperations.Concrete;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties.Config;
using Fenleno.ExtensionKit.Modules.AutoProperties;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;
using Fenleno.ExtensionKit.Modules.AutoStateTransition;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Config;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules;
using Fenleno.ExtensionKit.Modules.DataTransfer;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.State;
using Fenleno.ExtensionKit.Modules.EmailNotifications;
using Fenleno.ExtensionKit.Modules.EmailNotifications.Config;
using Fenleno.ExtensionKit.Modules.ExcelIntegration;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config;
using Fenleno.ExtensionKit.Modules.ExcelWriter;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config;
using Fenleno.ExtensionKit.Modules.ExtendedAssignments;
using Fenleno.ExtensionKit.Modules.HttpIntegration;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Config;
using Fenleno.ExtensionKit.Modules.Notifications;
using Fenleno.ExtensionKit.Modules.Notifications.Config;
using Fenleno.ExtensionKit.Modules.ObjectCreator;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config;
using Fenleno.ExtensionKit.Modules.ObjectProcessing.Config.Executed;
using Fenleno.ExtensionKit.Modules.Orchestrator.Config;
using Fenleno.ExtensionKit.Modules.PropertyBuilder;
using Fenleno.ExtensionKit.Modules.PropertyBuilder.Config;
using Fenleno.ExtensionKit.Modules.PropertyOperations;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Config;
using Fenleno.ExtensionKit.Modules.Reporting;
using Fenleno.ExtensionKit.Modules.Reporting.Config;
using Fenleno.ExtensionKit.Modules.RuleBased;
using Fenleno.ExtensionKit.Modules.SqlIntegration;
using Fenleno.ExtensionKit.Modules.SqlIntegration.Config;
using Fenleno.ExtensionKit.Modules.Validations.Config;
using Fenleno.ExtensionKit.Modules.Validator;
using Fenleno.ExtensionKit.Modules.Validator.Config;
using Fenleno.ExtensionKit.Modules.Versioning;
using Fenleno.ExtensionKit.Modules.Versioning.Config;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config;
using Fenleno.ExtensionKit.Modules.WordIntegration;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config;
using Fenleno.ExtensionKit.Modules.WordWriter;
using Fenleno.ExtensionKit.Modules.WordWriter.Config;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.VAF.Dashboard.Licensing;
using Fenleno.ExtensionKit.VAF.Dashboard.Modules;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Logging;

namespace Fenleno.ExtensionKit.VAF
{
    public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
    {
        /// <summary>
        /// Checks run in this order: React, the module exists and is enabled, the object is
        /// entering a state, and at least one rule is configured for it. Any failed check ends the
        /// handler silently, and the trace line is written only after execution.
        /// </summary>
        private void AutoStateTransitionEventHandler(EventHandlerEnvironment env)
        {
            if (!React(env))
                return;

            if (AutoStateTransitionModule is null || !AutoStateTransitionModule.Enabled)
                return;

            if (env is null || env.ObjVerEx is not { IsEnteringState: true })
                return;
            
            // ToList builds the rule sequence once, so the emptiness check and the execution use
            // the same list. A null result from GetConfiguredRules is treated like an empty one.
            var rules = AutoStateTransitionModule.GetConfiguredRules(env.ObjVerEx)?.ToList();

            if (rules is null || !rules.Any())
                return;

            AutoStateTransitionModule.ExecuteInEventHandler(env.ObjVerEx, rules);

            // When ObjVer is null, the null-conditional call logs a null object ID instead of
            // throwing.
            logger.Trace("New event handler rules execution on object {Obj}.", env.ObjVer?.TryGetObjIDString());
        }

        #region EXCEL INTEGRATION - submodule -
        public void InitializeExcelIntegrationModule()
            => Enrich(null, CreateExcelIntegrationModule);

        /// <summary>
        /// The old configuration may be null, and then the module receives a null previous section.
        /// The new configuration is dereferenced directly, so it must not be null.
        /// </summary>
        public void UpdateExcelIntegrationModule(Config.Configuration old, Config.Configuration @new) =>
            TryEnrich(ExcelIntegrationModule, () => ExcelIntegrationModule.OnConfigUpdate(PermanentVault, old?.ExcelIntegration, @new.ExcelIntegration, @new.Environments),
                                                  "There was an error updating module configuration.");

        /// <summary>
        /// A null configuration passes a null section to Validate instead of throwing here.
        /// </summary>
        public IEnumerable<ValidationFinding> ValidateExcelIntegrationModule(Config.Configuration config)
            => TryEnrich(ExcelIntegrationModule,
                         () => ExcelIntegrationModule.Validate(config?.ExcelIntegration),
                         "There was an error validating module configuration.");

        /// <summary>
        /// Unlike the state transition handler, this one rejects a null environment or object
        /// before calling React.
        /// </summary>
        private void ExcelIntegrationEventHandler(EventHandlerEnvironment env)
        {
            if (env is null || env.ObjVerEx is null)
                return;

            if (!React(env))
                return;

            // The module is read into a local once, so the null check and the call below use the
            // same instance.
            var excelIntegrationModule = ExcelIntegrationModule;

            if (excelIntegrationModule is null)
                return;

            var permanentVault = PermanentVault;
            // A missing configuration sends a null section to the module, not an empty one.
            var configuration = Configuration?.ExcelIntegration;
            var objVer = env.ObjVerEx;
            var currentUserId = env.CurrentUserID;
            var transactionIdValue = env.CurrentTransactionID;
            // The transaction ID goes out as its display text. With no current transaction, null
            // is passed.
            var transactionIdString = transactionIdValue is not null ? transactionIdValue.DisplayValue : null;
            var eventType = env.EventType;

            excelIntegrationModule.EventHandler(permanentVault, configuration, objVer, currentUserId, transactionIdString, eventType);
        }
        #endregion

        /// <summary>
        /// The generated license, if used.
        /// </summary>
        public Fenleno.ExtensionKit.Common.License LicenseContent 
            => base.License is not null && base.License.HasContent ? base.License.Content<Fenleno.ExtensionKit.Common.License>() : null;

        public override string GetDashboardContent(IConfigurationRequestContext context)
        {
            StatusDashboard dashboard = new StatusDashboard
            {
                // refresh every 30 seconds
                RefreshInterval = 30
            };

            // The names are produced lazily and recomputed on each enumeration. For example,
            // modules A (active), B (Unavailable) and a null entry yield only "A". If GetModules
            // returns null, availableModules is null.
            IEnumerable<string> availableModules = GetModules()
                ?.Where(m => m is not null && m.Status != ModuleStatus.Unavailable)
                .Select(i => i.Name);
        
            dashboard.AddContent(TryGetDashboardContent(context, availableModules));
                
            return dashboard.ToString();
        }

        /// <summary>
        /// Sections are added in this order: application info, licensing, modules, logging, then
        /// asynchronous operations. An exception in any of them replaces the whole collection with
        /// one error block, so no partial dashboard is shown.
        /// </summary>
        private IDashboardContent TryGetDashboardContent(IConfigurationRequestContext context, IEnumerable<string> availableModules)
        {
            IDashboardContent content;
            try
            {
                DashboardContentCollection collection = new();
                // insert application info dashboard
                collection.Add(ApplicationInfoDashboardContent(context));
                // licensing
                collection.Add(LicenseDashboardExtensions.GenerateLicenseDashboardContent(License, availableModules));
                //modules
                collection.Add(ModulesDashboardExtensions.GenerateModulesDashboardContent(PermanentVault, GetModules(),LicenseContent,TaskManager, true, TaskQueueId, ScheduledTaskQueueId, RecalculateTaskQueueId, DailyPropertyRecalculationTaskQueueId,EmailDigestTaskQueueId));
                // logging
                collection.Add(GetLoggingDashboardContent(context));
                // insert asynchronous operation dashboard
                collection.Add(AsynchronousOperationDashboardContent(context));
                content = collection;
            }
            catch (Exception e)
            {
                // The message and stack trace are HTML-encoded so their text is not read as
                // markup. Newlines in the trace become line breaks.
                content = new DashboardCustomContent($"<p>An error occurred generating dashboard. {WebUtility.HtmlEncode(e.Message)}{"<br/>"}{WebUtility.HtmlEncode(e.StackTrace)?.Replace("\n", "<br/>")}</p>");
            }

            return content;
        }

        /// <summary>
        /// Always adds the section heading, even when the body below it is an error or a
        /// placeholder.
        /// </summary>
        private DashboardContentCollection AsynchronousOperationDashboardContent(IConfigurationRequestContext context)
        {
            DashboardContentCollection dashboardContentCollection = new();
            dashboardContentCollection.Add(new DashboardCustomContent("<h2>Asynchronous operations</h2>"));
            dashboardContentCollection.Add(TryGetAsynchronousOperationDashboardContent(context));
            return dashboardContentCollection;
        }

        /// <summary>
        /// This section has its own try block, so a failure here shows a local error message
        /// instead of reaching the outer handler.
        /// </summary>
        private IDashboardContent TryGetAsynchronousOperationDashboardContent(
            IConfigurationRequestContext context)
        {
            IDashboardContent content;
            try
            {
                content = GetAsynchronousOperationDashboardContent(context);
            }
            catch (Exception e)
            {
                content = new DashboardCustomContent($"<p>An error occurred. {WebUtility.HtmlEncode(e.Message)}{"<br/>"}{WebUtility.HtmlEncode(e.StackTrace)?.Replace("\n", "<br/>")}</p>");
            }

            // A null result means no asynchronous operations are configured, and the section then
            // shows that notice.
            if (content is null)
                content = new DashboardCustomContent($"<p>No asynchronous operations configured.</p>");
            return content;
        }

        /// <summary>
        /// The name, version, publisher and required version are each HTML-encoded before being
        /// placed in the heading and paragraph.
        /// </summary>
        private DashboardCustomContent ApplicationInfoDashboardContent(IConfigurationRequestContext context) =>
            new(
                $"<h2>{WebUtility.HtmlEncode(GetName(context) + " " + GetVersion())}</h2>" + "<p>" +
                $"{WebUtility.HtmlEncode("Published by " + GetPublisher())}<br/>" +
                $"{WebUtility.HtmlEncode("Required M-Files version: " + GetRequiredMFilesVersion())}<br/>" +
                $"<br/>For all issues and inquiries, contact us at <em>support@vendor.example</em>.<br/>" +
                $"By using this software, you accept the license agreement at <em>go.vendor.example/eula</em>." +
                $"</p>");

        /// <summary>
        /// Returns a list of commands to use in the extension.
        /// </summary>
        public override IEnumerable<CustomDomainCommand>
            GetCommands(IConfigurationRequestContext context)
        {
            // The list starts with the base class commands. A null result or an exception gives an
            // empty list, so module commands and the refresh command are still returned.
            List<CustomDomainCommand> dashboardActions;

            try
            {
                // return collection of extended dashboard options
                dashboardActions = base.GetCommands(context)?.ToList() ?? new List<CustomDomainCommand>();
            }
            catch (Exception e)
            {
                // only in extreme cases
                dashboardActions = new List<CustomDomainCommand>();
            }

            // add commands from individual VaultApplicationModules
            foreach (var module in GetModules() ?? Array.Empty<IEKModule>())
            {
                // A null module or a module with null Commands adds nothing.
                dashboardActions.AddRange(module?.Commands ?? new List<CustomDomainCommand>());
            }

            // Appends the refresh dashboard command after all base and module commands, so it
            // always shows last in the list.
            dashboardActions.Add(refreshDashboardCommand);

            return dashboardActions;
        }

        #region EXCEL WRITER - submodule -
        /// <summary>
        /// Uses the same Enrich and TryEnrich pattern as the Excel integration members above, with
        /// the ExcelWriter configuration section.
        /// </summary>
        public void InitializeExcelWriterModule()
            => Enrich(null, CreateExcelWriterModule);

        /// <summary>
        /// As with the Excel integration update, a null old configuration is allowed, but the new
        /// one must be present.
        /// </summary>
        public void UpdateExcelWriterModule(Config.Configuration old, Config.Configuration @new) =>
            TryEnrich(ExcelWriterModule, () => ExcelWriterModule.OnConfigUpdate(PermanentVault, old?.ExcelWriter, @new.ExcelWriter, @new.Environments),
                                                  "There was an error updating module configuration.");

        public IEnumerable<ValidationFinding> ValidateExcelWriterModule(Config.Configuration config)
            => TryEnrich(ExcelWriterModule,
                         () => ExcelWriterModule.Validate(config?.ExcelWriter),
                         "There was an error validating module configuration.");
        #endregion
    }
}
