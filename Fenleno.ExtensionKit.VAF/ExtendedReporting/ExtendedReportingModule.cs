/*
 * Runs report rules: each run builds a data exporter and a data converter from the rule's
 * settings, collects the objects to export, and passes them to a report generator, whose result is
 * logged as the destination. Triggered runs either execute at once inside the transaction or are
 * queued as an extension method call named "ExtendedReportingRule". On-demand runs queue one such
 * call per matching object, or one call with no source when nothing matches. One outgoing mail
 * server, built from the configuration, is handed to every exporter; configuration updates rebuild
 * or clear it, and otherwise it is created on first use.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Serilog;
using Serilog.Context;
using Serilog.Events;
using SerilogTimings;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Email.MailServers;
using Fenleno.ExtensionKit.VAF.Common.ExtMethods;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting
{
    public class ExtendedReportingModule : TriggerBasedModule<Configuration, ExtendedReportingRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// Cached mail server shared by all exporters; it is null while the module or its
        /// configuration is disabled, or while building it failed.
        /// </summary>
        private OutgoingMailServer _server;

        public override ushort EventId => 8160;
        public override string Key => "ExtendedReporting";
        public override string Name => "Extended reporting";
        public override string Description => "Define rules for generating reports from data in vault.";

        /// <summary>
        /// The getter builds the server on demand when none is cached and a mail server is
        /// configured. A failed build is logged and null is returned, so the next access tries
        /// again. The setter is used by the configuration update logic.
        /// </summary>
        private OutgoingMailServer Server
        {
            get
            {
                if (_server == null && Config?.MailServer != null)
                {
                    Log.Verbose("Initializing e-mail server.");
                    try
                    {
                        _server = new OutgoingMailServer(Config.MailServer);
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e, "Invalid e-mail server configuration.");
                    }
                }

                return _server;
            }
            set => _server = value;
        }

        /// <summary>
        /// Calls the private update with no old configuration, so an enabled configuration that has
        /// a mail server gets its server built right away rather than on first use.
        /// </summary>
        public ExtendedReportingModule(IApplicationLicense license, Config.Configuration config)
            : base(license, config) => OnConfigUpdate(null, GetConfigFromAppConfig(config));

        public sealed override Configuration GetConfigFromAppConfig(Config.Configuration appConfig) => appConfig?.ExtendedReporting;


        /// <summary>
        /// A missing rule or trigger object, or a disabled rule, is ignored. A transactional
        /// context runs the report now with the source-object overload. A non-transactional context
        /// queues the same work as an extension method call. Any other context does nothing.
        /// </summary>
        protected override void ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, ExtendedReportingRule rule, ExecutionContext executionContext, int currentUserID = -1)
        {
            using (LogContext.PushProperty("Rule", rule?.Name))
            using (LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (rule == null || triggerObj == null || !rule.Enabled)
                    return;

                Log.Debug("Source object {Obj} matches rule.", triggerObj.UniqueObjectID());

                if (executionContext == ExecutionContext.Transactional)
                {
                    ExecuteRule(rule, triggerObj, vaultSearchResult, currentUserID);
                    return;
                }

                if (executionContext == ExecutionContext.NonTransactional)
                    ExecuteExtMethod(
                        "ExtendedReportingRule",
                        new ExtendedReportingModuleExtMethodInput(rule.Name, triggerObj, vaultSearchResult,
                            currentUserID), triggerObj.ObjID, triggerObj.Vault);
            }
        }

        /// <summary>
        /// Both objects are refreshed first, so the exporter, the converter and the object search
        /// see current property values. The converter receives the source file taken from the
        /// source object.
        /// </summary>
        public void ExecuteRule(ExtendedReportingRule rule, ObjVerEx source, ObjVerEx vaultSearch, int userID)
        {
            using (LogContext.PushProperty("Rule", rule?.Name))
            using (LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (rule == null || source?.Vault == null) return;

                source.Refresh();
                vaultSearch?.Refresh();

                var exporter = rule.ExportDestinationSettings?.DataExporterFactory(Server, source);
                Log.Verbose("Initialized {DataExporterType} data exporter.", exporter?.GetType().Name);

                var converter =
                    rule.FileFormatSettings?.DataConverterFactory(rule.SourceFile?.GetSourceFile(source));
                Log.Verbose("Initialized {DataConverterType} data converter.", converter?.GetType().Name);

                var reportGenerator = new Generators.ReportGenerator(converter, exporter);
                Log.Verbose("Initialized {ReportGeneratorType} report generator.", reportGenerator.GetType().Name);

                // When the rule has no export data, an empty set is used, so the generator still
                // runs with no objects.
                var objs = rule.ExportData?.ObjectsForExport.Find(source, rule.ObjectsRetrievalTimeout) ??
                           new HashSet<ObjVerEx>();
                Log.Verbose("Got {ExportedObjectsCnt} objects for export.", objs.Count);

                var result = reportGenerator.Execute(source.Vault, objs, rule.ExportData?.PropertiesForExport);

                // The report kind in the message is the exporter's type name with the trailing
                // "DataExporter" trimmed and the rest lowercased.
                Log.Information(
                    $"Rule generated {converter?.FileExtension} " +
                    $"{exporter?.GetType().Name.TrimEnd("DataExporter", StringComparison.CurrentCulture)?.ToLower()} report {{ExportDest}} " +
                    $"using object {{Obj}} as source.", result, source.UniqueObjectID());
            }
        }

        /// <summary>
        /// Variant for runs with no source object. The exporter is built from the vault, the
        /// converter gets no source file, and the object search runs against the vault.
        /// </summary>
        public void ExecuteRule(ExtendedReportingRule rule, Vault vault)
        {
            using (LogContext.PushProperty("Rule", rule?.Name))
            using (LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (rule == null || vault == null)
                    return;

                var exporter = rule.ExportDestinationSettings?.DataExporterFactory(Server, vault);
                Log.Verbose("Initialized {DataExporterType} data exporter.", exporter?.GetType().Name);

                var converter = rule.FileFormatSettings?.DataConverterFactory(null);
                Log.Verbose("Initialized {DataConverterType} data converter.", converter?.GetType().Name);

                var reportGenerator = new Generators.ReportGenerator(converter, exporter);
                Log.Verbose("Initialized {ReportGeneratorType} report generator.", reportGenerator.GetType().Name);

                var objs = rule.ExportData?.ObjectsForExport.Find(vault, rule.ObjectsRetrievalTimeout) ??
                           new HashSet<ObjVerEx>();
                Log.Verbose("Got {ExportedObjectsCnt} objects for export.", objs.Count);

                var result = reportGenerator.Execute(vault, objs, rule.ExportData?.PropertiesForExport);

                Log.Information(
                    $"Rule generated {converter?.FileExtension} " +
                    $"{exporter?.GetType().Name.TrimEnd("DataExporter", StringComparison.CurrentCulture)?.ToLower()} report {{ExportDest}}.",
                    result);
            }
        }

        /// <summary>
        /// Nothing runs for a missing or disabled rule. Matching objects are fetched first, and a
        /// null result counts as none found.
        /// </summary>
        protected override void ExecuteRuleOnDemand(ExtendedReportingRule rule, Vault vault,
            Func<ExtendedReportingRule, bool> cancelFunction = null)
        {
            if (rule == null || !rule.Enabled)
                return;

            // A Serilog timing operation at Debug level. It is marked complete only after every
            // object has been queued; a cancellation cancels it instead.
            using (var operation = Operation
                .At(LogEventLevel.Debug)?
                .Begin("Executing {Module} scheduled action", Name)?
                .EnrichWith("ModuleName", Name)?
                .EnrichWith("Rule", rule))
            {
                var objects = TryGetMatchingObjects(rule, vault, true)?.ToList() ??
                              new List<(ObjVerEx source, ObjVerEx vaultSearchResult)>();

                // The search can take a while, so cancellation is checked before anything is
                // queued.
                if (IsCanceled(rule, cancelFunction))
                {
                    operation?.Cancel();
                    return;
                }

                // With no matches, the rule still runs once as a single queued call with no source
                // object.
                if (!objects.Any())
                {
                    Retry(() => ExecuteExtMethod("ExtendedReportingRule",
                        new ExtendedReportingModuleExtMethodInput(rule.Name, null, null, -1), null, vault));
                    return;
                }

                // Cancellation is checked again before each object, so objects not yet reached are
                // never queued. A failure on one object is logged and the loop moves on to the
                // next.
                foreach (var (obj, vaultSearchResult) in objects)
                {
                    try
                    {
                        if (IsCanceled(rule, cancelFunction))
                        {
                            operation?.Cancel();
                            return;
                        }

                        // Each call is wrapped in a retry tied to the object's ID.
                        Retry(obj?.ObjID,
                            () => ExecuteExtMethod("ExtendedReportingRule",
                                new ExtendedReportingModuleExtMethodInput(rule.Name, obj, vaultSearchResult, -1), obj?.ObjID,
                                obj?.Vault));
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e, "Error in rule on source {Obj}.", obj?.UniqueObjectID());
                    }
                }

                operation?.Complete();
            }
        }

        /// <summary>
        /// Runs the base update first, then the mail-server handling below.
        /// </summary>
        public override void OnConfigUpdate(Vault vault, Configuration oldConfig, Configuration newConfig)
        {
            base.OnConfigUpdate(vault, oldConfig, newConfig);

            OnConfigUpdate(oldConfig, newConfig);
        }

        /// <summary>
        /// Decides whether the cached mail server must be dropped or rebuilt after a configuration
        /// change.
        /// </summary>
        private void OnConfigUpdate(Configuration oldConfig, Configuration newConfig)
        {
            // A disabled module, a missing configuration or a disabled configuration clears the
            // server.
            if (!Enabled || newConfig == null || !newConfig.Enabled)
            {
                Server = null;
                return;
            }

            // The cast to object makes this a reference comparison. Replacing the mail server
            // settings object triggers a rebuild; the same instance with edited fields does not. A
            // change in the enabled flag also triggers a rebuild.
            if ((object)oldConfig?.MailServer != newConfig.MailServer || oldConfig?.Enabled != newConfig.Enabled)
            {
                if (newConfig.MailServer == null || !newConfig.Enabled)
                {
                    Server = null;
                    return;
                }

                if (newConfig.MailServer != null && newConfig.Enabled)
                    try
                    {
                        // A construction error is logged as an invalid configuration.
                        Server = new OutgoingMailServer(newConfig.MailServer);
                        Log.Verbose("Initialized e-mail server.");
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e, "Invalid e-mail server configuration.", Name);
                    }
            }
        }
    }
}
