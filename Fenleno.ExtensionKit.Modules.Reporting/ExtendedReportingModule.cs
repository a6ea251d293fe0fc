/*
 * Builds report files from vault data and sends them to a destination chosen per rule. Each run
 * has two phases. ExecuteRuleInMemory creates the report bytes and passes them to
 * SourceObjectModifications.GetModifications. CommitRuleModifications later reads the bytes from
 * the modifications' AdditionalData and exports them with the converter's file extension. An
 * outgoing mail server, created on first use, is handed to every exporter factory and is dropped
 * or rebuilt when configuration changes. Validate reports the self-retriggering rule shapes as
 * errors, and CommitRuleModifications checks the same shapes again and skips those rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.IO;
using MFiles.VAF;
using MFiles.VAF.Core;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFilesAPI;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.DataExport;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Common.Email.Config;
using Fenleno.ExtensionKit.Common.Email.MailServers;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Integrations;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Modules.Reporting.Config;
using Fenleno.ExtensionKit.Modules.Reporting.Config.AdvancedReport;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination;
using Fenleno.ExtensionKit.Modules.Reporting.DataConverters;
using Fenleno.ExtensionKit.Modules.Reporting.DataExporters;
using Fenleno.ExtensionKit.Modules.Reporting.Modifications;

namespace Fenleno.ExtensionKit.Modules.Reporting
{
    public class ExtendedReportingModule : TriggerBasedModuleHybrid<Configuration, ExtendedReportingRuleGroup, ExtendedReportingRule, Common.Config.Common.AdvancedModuleSettings>
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public override ushort EventId => 8160;
        public override string Key => @"ExtendedReporting";
        public override string Name => @"Reporting";
        public override string Description => @"Define rules for generating reports from data in vault.";
        /// <summary>
        /// Returning true lets rules run with no source object. ExecuteRuleInMemory and
        /// CommitRuleModifications both have a branch for a null source.
        /// </summary>
        protected override bool AllowExecutionWithoutSource => true;

        private OutgoingMailServer _server;
        /// <summary>
        /// The server is created on the first read while the configuration has a mail server, and
        /// is null otherwise. OnConfigUpdate uses the setter to clear it or replace it. A server
        /// built in the getter is not wrapped in the try/catch that OnConfigUpdate uses.
        /// </summary>
        private OutgoingMailServer Server
        {
            get
            {
                if (_server == null && Config?.MailServer != null)
                {
                    Log.Trace("Initializing e-mail server.");
                    _server = new OutgoingMailServer(Config.MailServer);
                }
                return _server;
            }
            set => _server = value;
        }

        public ExtendedReportingModule(MFiles.VAF.IApplicationLicense license, Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
            // Passing a null old configuration means any configured mail server counts as changed,
            // so it is built at startup.
            OnConfigUpdate(null, config);
        }
        
        /// <summary>
        /// The base findings are copied into a list, and a null result becomes an empty list. A
        /// null configuration adds nothing. Example: an ObjectChanged rule with no monitored
        /// properties and a Vault destination gets an error. The same rule with a different
        /// destination gets none.
        /// </summary>
        public override IEnumerable<ValidationFinding> Validate(Configuration config)
        {
            var findings = base.Validate(config)?.ToList() ?? new List<ValidationFinding>();

            foreach (var rule in (config?.Rules) ?? new List<ExtendedReportingRule>()) // If monitored property is not specified, user might accidentally invoke infinite loop.
            {
                if (rule == null)
                    continue;

                if (rule.Trigger == Trigger.ObjectChanged && rule.MonitoredProperties?.Any() != true && rule.ExportDestinationSettings.Destination == ExportDestination.Vault)
                {
                    findings.Add(new ValidationFinding(ValidationFindingType.Error, rule.Name, "Rule configuration will produce an infinite loop and result in error."));
                }
                else if (rule.Trigger == Trigger.ObjectMetadataChanged && rule.MonitoredProperties?.Any() != true)
                {
                    if (rule.Properties.Any() == false)
                        findings.Add(new ValidationFinding(ValidationFindingType.Error, rule.Name, "Rule configuration will produce an infinite loop and result in error."));
                }
            }

            return findings;
        }
        
        /// <summary>
        /// The rule name and business-critical flag are pushed into the NLog scope while this
        /// method runs. A null or disabled rule returns the modifications without any report bytes.
        /// Advanced rules always use the source-based generator, which returns an empty array, not
        /// null, when there is no trigger object. Other rule types switch to the vault-only
        /// overload in that case.
        /// </summary>
        protected override UncommittedRuleModifications ExecuteRuleInMemory(ObjVerEx triggerObj, ObjVerEx vaultSearch, ExtendedReportingRule rule, TriggerMatchType matchType, Common.ExecutionContext executionContext, int currentUserID = -1)
        {
            using var ruleContext = ScopeContext.PushProperty("Rules", new []{ rule?.Name } );
            using var businessCriticalContext = ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);
            var modifications = new UncommittedRuleModifications(rule, triggerObj?.ObjID, vaultSearch?.ObjID, null);

            if (rule == null || rule.Enabled == false)
                return modifications;

            byte[] data = null;
            if (rule.ReportType == ReportType.Advanced)
                data = GenerateAdvancedReportFile(rule, triggerObj, vaultSearch);
            else
                data = triggerObj == null
                    ? GenerateReportFile(rule, PermanentVault)
                    : GenerateReportFile(rule, triggerObj, vaultSearch);

            // These fresh, empty containers are handed to GetModifications together with the
            // generated bytes.
            var sourceModifications = new UncommittedModification(null, null, null);
            var updatedProperties = new List<PropertyValue>();

            SourceObjectModifications.GetModifications(modifications, triggerObj, vaultSearch, rule, data, sourceModifications,
                updatedProperties);

            return modifications;
        }

        /// <summary>
        /// Returns an empty array for a null rule or a source with no vault. The source and the
        /// search object are refreshed first, so conversion reads their current state.
        /// </summary>
        private byte[] GenerateAdvancedReportFile(ExtendedReportingRule rule, ObjVerEx source, ObjVerEx vaultSearch)
        {
            using var ruleContext = ScopeContext.PushProperty("Rules", new[] { rule?.Name });
            using var businessCriticalContext = ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);
            if (rule == null || source?.Vault == null)
                return new byte[0];

            source.Refresh();
            vaultSearch?.Refresh();

            var dataExporter = rule.ExportDestinationSettings?.DataExporterFactory(Server, source);
            Log.Trace("Initialized {DataExporterType} data exporter.", dataExporter?.GetType().Name);
            
            // The converter comes from the advanced export settings, with the rule's source file
            // resolved against the source object.
            var dataConverter = rule.AdvancedExportData.DataConverterFactory(rule.SourceFile?.GetSourceFile(source));
            Log.Trace("Initialized {DataConverterType} data converter.", dataConverter?.GetType().Name);

            // The paragraph object search is run from the source with the rule's timeout. With no
            // search configured, the report is converted over an empty set.
            var objectsToExport =
                rule.AdvancedExportData.WordSettings.ParagraphContentSettings.ParagraphObjectsSearch?.Find(source,
                    rule.ObjectsRetrievalTimeout, true) ?? new HashSet<ObjVerEx>();
            Log.Trace("Got {ExportedObjectsCnt} objects for export.", objectsToExport.Count);
            
            using var convertedData = dataConverter?.Convert(source, vaultSearch, objectsToExport, rule.ObjectsRetrievalTimeout);
            var data = convertedData.ToByteArray();
            Log.Trace("Generated data for report.");
            return data;
        }
        
        /// <summary>
        /// Same flow as the advanced generator, but it converts a flat data table. Unlike that
        /// generator, it returns null for a null rule or a source with no vault.
        /// </summary>
        private byte[] GenerateReportFile(ExtendedReportingRule rule, ObjVerEx source, ObjVerEx vaultSearch)
        {
            using var ruleContext = ScopeContext.PushProperty("Rules", new[] { rule?.Name });
            using var businessCriticalContext = ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);
            if (rule == null || source?.Vault == null)
                return null;

            source.Refresh();
            vaultSearch?.Refresh();

            var dataExporter = rule.ExportDestinationSettings?.DataExporterFactory(Server, source);
            Log.Trace("Initialized {DataExporterType} data exporter.", dataExporter?.GetType().Name);
            
            var dataConverter = rule.FileFormatSettings?.DataConverterFactory(rule.SourceFile?.GetSourceFile(source));
            Log.Trace("Initialized {DataConverterType} data converter.", dataConverter?.GetType().Name);

            // The rows come from rule.ExportData, evaluated relative to the source object within
            // the rule's retrieval timeout.
            var dataTableForExport = TargetSearch.GetDataTable<PropertyForExportWithStyle>(rule.ExportData, source, rule.ObjectsRetrievalTimeout);

            using var convertedData = dataConverter?.Convert(dataTableForExport);
            var data = convertedData.ToByteArray();
            Log.Trace("Generated data for report.");
            return data;
        }

        // Runs without a source object (scheduled or run-once rules with no trigger source): the objects are found in
        // the vault alone and no source file can be resolved, as in CommitRuleModifications.
        private byte[] GenerateReportFile(ExtendedReportingRule rule, Vault vault)
        {
            using var ruleContext = ScopeContext.PushProperty("Rules", new[] { rule?.Name });
            using var businessCriticalContext = ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);
            if (rule == null || vault == null)
                return null;

            var dataConverter = rule.FileFormatSettings?.DataConverterFactory(null);
            Log.Trace("Initialized {DataConverterType} data converter.", dataConverter?.GetType().Name);

            var dataTableForExport = TargetSearch.GetDataTable<PropertyForExportWithStyle>(rule.ExportData, vault, rule.ObjectsRetrievalTimeout);

            using var convertedData = dataConverter?.Convert(dataTableForExport);
            var data = convertedData.ToByteArray();
            Log.Trace("Generated data for report.");
            return data;
        }

        /// <summary>
        /// The loop checks are repeated here, so a rule that should not run still does not run. In
        /// that case base.CommitRuleModifications is never called, and a result with null
        /// modifications is returned. Otherwise the base commit runs first. Export happens only for
        /// a reporting rule whose AdditionalData is a byte array.
        /// </summary>
        public override CommittedRuleVaultModifications CommitRuleModifications(UncommittedRuleModifications modifications, Vault vault, Common.ExecutionContext executionContext, MFEventHandlerType eventType, int currentUserID = -1)
        {
            var rule = modifications.Rule as ExtendedReportingRule;
            if (rule?.Trigger == Trigger.ObjectChanged && rule.MonitoredProperties?.Any() != true && rule.ExportDestinationSettings.Destination == ExportDestination.Vault)
            {
                Log.Warn("Rule {RuleName} will not be executed because its configuration produce an infinite loop and result in error. \nConsider adding a Monitored property or change the Trigger type in the configuration.", rule?.Name);
                return new CommittedRuleVaultModifications(modifications.Rule, null);
            }
            else if (rule?.Trigger == Trigger.ObjectMetadataChanged && rule.MonitoredProperties?.Any() != true && rule.Properties.Any() == false)
            {
                Log.Warn("Rule {RuleName} will not be executed because its configuration produce an infinite loop and result in error. \nConsider adding a Monitored property or change the Trigger type in the configuration.", rule?.Name);
                return new CommittedRuleVaultModifications(modifications.Rule, null); 
            }
            
            var committedData = base.CommitRuleModifications(modifications, vault, executionContext, eventType, currentUserID);
            // Rule is null when modifications.Rule is not an ExtendedReportingRule, so only the
            // base commit applies.
            if (rule == null)
                return committedData;
            
            var data = modifications.AdditionalData as byte[];
            if (data == null)
                return committedData;

            // The source is rebuilt from the stored object type and ID, using the vault passed in.
            var source = modifications.Source == null
                ? null
                : new ObjVerEx(vault, modifications.Source.Type, modifications.Source.ID);
            // Without a source, the exporter factory gets the vault, matching the vault-only
            // generation path.
            var dataExporter = source != null
                ? rule.ExportDestinationSettings?.DataExporterFactory(Server, source)
                : rule.ExportDestinationSettings?.DataExporterFactory(Server, vault);
            Log.Trace("Initialized {DataExporterType} data exporter.", dataExporter?.GetType().Name);


            // The converter is rebuilt here only to obtain the FileExtension for the export and
            // the log line. The bytes were already converted in memory.
            DataConverter dataConverter;

            if (source != null)
            {
                // An advanced report has no file format settings of its own (hidden in the editor): its converter names the extension.
                dataConverter = rule.ReportType == ReportType.Advanced
                    ? rule.AdvancedExportData?.DataConverterFactory(rule.SourceFile?.GetSourceFile(source))
                    : rule.FileFormatSettings?.DataConverterFactory(rule.SourceFile?.GetSourceFile(source));
            }
            else
            {
                dataConverter = rule.ReportType == ReportType.Advanced ? rule.AdvancedExportData?.DataConverterFactory(null) : rule.FileFormatSettings?.DataConverterFactory(null);
            }
            Log.Trace("Initialized {DataConverterType} data converter.", dataConverter?.GetType().Name);

            // The stored bytes are wrapped in a stream and exported once. The name the exporter
            // returns is only logged.
            using var dataStream = new MemoryStream(data);
            var reportName = dataExporter?.Export(dataStream, dataConverter?.FileExtension);
            // The exporter's type name, trimmed with "DataExporter" and lowercased, labels the
            // report kind in this log line.
            Log.Info("Rule generated {ReportExtension} {ReportType} report {ReportName}.", dataConverter?.FileExtension, dataExporter?.GetType().Name.TrimEnd("DataExporter", StringComparison.CurrentCulture)?.ToLower(), reportName);
            
            return committedData;
        }
        
        /// <summary>
        /// The report bytes count as a modification on their own. A rule that changes no properties
        /// but produced bytes still reaches the commit step. Because the test is only "is byte[]",
        /// an empty array from the advanced generator also counts.
        /// </summary>
        protected override bool ModificationsExist(UncommittedRuleModifications result)
        {
            bool modificationsExist = base.ModificationsExist(result);
            if (modificationsExist)
                return true;

            return result?.AdditionalData is byte[];
        }

        /// <summary>
        /// The module key and name are scoped onto every log line written during the update. The
        /// base update runs before the local mail server handling.
        /// </summary>
        public override void OnConfigUpdate(Vault vault, Configuration oldConfig, Configuration newConfig, EnvironmentsConfiguration env)
        {
            using var moduleKeyContext = ScopeContext.PushProperty("ModuleKey", Key);
            using var moduleNameContext = ScopeContext.PushProperty("ModuleName", Name);
            base.OnConfigUpdate(vault, oldConfig, newConfig, env);
            OnConfigUpdate(oldConfig, newConfig);
        }
        
        /// <summary>
        /// Decides whether the mail server must be cleared, rebuilt or kept. If the settings are
        /// unchanged and the module is still enabled, the existing server is kept.
        /// </summary>
        private void OnConfigUpdate(Configuration oldConfig, Configuration newConfig)
        {
            // Disabled
            if (!Enabled || newConfig == null || !newConfig.Enabled)
            {
                Server = null;
                return;
            }

            // (Re)initialize mail server if changed
            OutgoingMailServerConfig oldMailSettings = oldConfig?.MailServer;
            OutgoingMailServerConfig newMailSettings = newConfig.MailServer;
            // oldConfig.Enabled is evaluated only when Equals returns true. With a null oldConfig
            // that needs both settings to be null, which the first clause already excludes.
            // Example: old config null and new settings present means Equals is false, so the
            // server is rebuilt.
            if ((oldMailSettings != null || newMailSettings != null) &&
                (!Equals(oldMailSettings, newMailSettings) ||
                 oldConfig.Enabled != newConfig.Enabled))
            {            
                // newConfig.Enabled is already known to be true here, so in practice this branch
                // drops the server only when the new configuration removed the mail settings.
                if (newMailSettings == null || !newConfig.Enabled)
                {
                    Server = null;
                    return;
                }
                
                // If construction fails, a warning is logged and Server keeps its previous value.
                try
                {
                    Server = new OutgoingMailServer(newConfig.MailServer);
                    Log.Trace("Initialized e-mail server.");
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Invalid e-mail server configuration.");
                }
            }
        }
    }

}
