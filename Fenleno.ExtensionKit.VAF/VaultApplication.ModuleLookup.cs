/*
 * Maps rule types, keys and names to the application's modules, and connects the
 * PropertyCalculations, EmailNotifications, ExtendedObjectTemplates and SqlIntegration modules to
 * configuration changes, validation and vault events. Rule-type lookup goes through a fixed table
 * of rule classes, while key and name lookup search the sequence from GetModules. Each shown
 * module has matching Initialize, Update and Validate methods, and the update and validate work
 * runs through TryEnrich with a fixed error message. Event handlers first check the environment
 * and React, then hand the object and the current configuration section to the module.
 */
using MFiles.VAF;
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;


using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;
using Fenleno.ExtensionKit.Modules.Versioning.Config;
using Fenleno.ExtensionKit.VAF.Config.ExtensionMethods;
using Fenleno.ExtensionKit.Modules.WordWriter.Config;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Config;
using Fenleno.ExtensionKit.Modules.SqlIntegration.Config;
using Fenleno.ExtensionKit.Modules.Validator.Config;
using Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates.Config;
using Fenleno.ExtensionKit.Modules.PropertyBuilder.Config;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties.Config;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules;
using Fenleno.ExtensionKit.Modules.EmailNotifications.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Config;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Config;
using Fenleno.ExtensionKit.Modules.Reporting.Config;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config;
using Fenleno.ExtensionKit.Modules.Orchestrator.Config;
using Fenleno.ExtensionKit.VAF.Orchestrator.Configuration;
using Fenleno.ExtensionKit.Modules.PropertyCalculations;
using Fenleno.ExtensionKit.Modules.EmailNotifications;
using Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates;
using Fenleno.ExtensionKit.Modules.SqlIntegration;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions.Config;
using Fenleno.ExtensionKit.Common.Email.MailServers;
using Fenleno.ExtensionKit.Common.Config.Common;
using MFilesAPI;
using MFiles.VAF.Common;
#pragma warning disable CA1001 // Allow the VaultApplication to release these objects. Conditionally initialized for different commands.
#pragma warning disable CA1063
 
namespace Fenleno.ExtensionKit.VAF
{
	public partial class VaultApplication : VaultApplicationWithScheduledRules<Fenleno.ExtensionKit.VAF.Config.Configuration>
	{
		/// <summary>
		/// Looks up the module that owns a rule class by the rule type's full name. A new
		/// dictionary is built on every call, so the values are whatever the module properties hold
		/// at that moment.
		/// </summary>
		public IEKModule GetModuleByRuleType(string fullTypeName)
		{
			// The collection initializer calls Add, so two rule types with the same FullName would
			// throw while the dictionary is being built. A null fullTypeName makes TryGetValue
			// throw ArgumentNullException.
			if (new Dictionary<string, IEKModule>()
			{
				{ typeof(OrchestratorRule<Fenleno.ExtensionKit.VAF.Orchestrator.Configuration.OrchestratedRule>).FullName, OrchestratorModule }
				,
				{ typeof(ExtendedPermissionsRule).FullName, ExtendedPermissionsModule }
				,
				{ typeof(PropertyCalculationRule).FullName, PropertyCalculationsModule }
				,
				{ typeof(PropertyOperationsRule).FullName, PropertyOperationsModule }
				,
				{ typeof(DocumentProcessingRule).FullName, DocumentProcessingModule }
				,
				{ typeof(EmailNotificationRule).FullName, EmailNotificationsModule }
				,
				{ typeof(AutoPropertyRule).FullName, AutoPropertiesModule }
				,
				{ typeof(AutoNumberingPropertyRule).FullName, AutoNumberingPropertiesModule }
				,
				{ typeof(CreateObjectRule).FullName, ObjectCreatorModule }
				,
				{ typeof(AutoPropertyBuilderRule).FullName, PropertyBuilderModule }
				,
				{ typeof(ObjectValidationRule).FullName, ValidatorModule }
				,
				{ typeof(SqlIntegrationRule).FullName, SqlIntegrationModule }
				,
				{ typeof(HttpIntegrationRule).FullName, HttpIntegrationModule }
				,
				{ typeof(ExcelIntegrationRule).FullName, ExcelIntegrationModule }
				,
				{ typeof(ExcelWriterRule).FullName, ExcelWriterModule }
				,
				{ typeof(WordIntegrationsRule).FullName, WordIntegrationModule }
				,
				{ typeof(WordWriterRule).FullName, WordWriterModule }
				,
				{ typeof(ExtensionMethodRule).FullName, ExtensionMethodsModule }
				,
				{ typeof(ExtendedReportingRule).FullName, ExtendedReportingModule }
				,
				{ typeof(DataTransferRule).FullName, DataTransferModule }
				,
				{ typeof(VaultToVaultSyncRule).FullName, VaultToVaultSyncModule }
				,
				{ typeof(VersioningRule).FullName, VersioningModule }
				,
				{ typeof(AutoStateTransitionRule).FullName, AutoStateTransitionModule }
				,
			}.TryGetValue(fullTypeName, out var typeModule))
				return typeModule;
			// Reached for any name not in the table. Callers that must not throw use
			// TryGetModuleByRuleType instead.
			throw new InvalidOperationException("Unsupported rule type: " + fullTypeName + ".");
		}
		/// <summary>
		/// Resolves a module by key and returns its advanced settings through
		/// GetAdvancedModuleConfiguration.
		/// </summary>
		public Fenleno.ExtensionKit.Common.Config.Common.AdvancedModuleSettings GetAdvancedModuleConfigurationByKey(string key)
		{
			// SingleOrDefault throws when two modules share the key. The m?.Key test means a null
			// key also matches null entries and modules whose Key is null.
			var module = GetModules()?.SingleOrDefault(m => m?.Key == key);
			// Covers both an unknown key and a null result from GetModules.
			if (module == null)
				throw new Exception("Unrecognized module: " + key);
			return GetAdvancedModuleConfiguration(module);
		}
		/// <summary>
		/// Unlike GetAdvancedModuleConfigurationByKey, this returns null rather than throwing when
		/// nothing matches or GetModules returns null, but it still throws on duplicate keys.
		/// </summary>
		public IEKModule GetModuleByKey(string key)
		{
			return GetModules()?.SingleOrDefault(m => m?.Key == key);
		}
		/// <summary>
		/// Same search as GetModuleByKey, but matched on Name, with the same null and duplicate
		/// behaviour.
		/// </summary>
		public IEKModule GetModuleByName(string name)
		{
			return GetModules()?.SingleOrDefault(m => m?.Name == name);
		}
		/// <summary>
		/// Non-throwing wrapper around GetModuleByRuleType.
		/// </summary>
		public bool TryGetModuleByRuleType(string fullTypeName, out IEKModule module)
		{
			try
			{
				// Every exception is caught, so a null name or a failure while building the lookup
				// table also yields false. A supported type whose module property is null still
				// returns true.
				module = GetModuleByRuleType(fullTypeName);
				return true;
			}
			catch (Exception) { module = null; return false; } //rule type not supported
		}
		public void InitializePropertyCalculationsModule()
		{
			// Passes null and the factory method CreatePropertyCalculationsModule to Enrich.
			Enrich<PropertyCalculationsModule>(null, CreatePropertyCalculationsModule);
		}
		public void UpdatePropertyCalculationsModule(Fenleno.ExtensionKit.VAF.Config.Configuration old, Fenleno.ExtensionKit.VAF.Config.Configuration @new)
		{
			// Both configurations may be null, so each section is read with ?. before it is passed
			// on. Environments always come from the new configuration.
			TryEnrich(PropertyCalculationsModule, () =>
			{
				PropertyCalculationsModule.OnConfigUpdate(PermanentVault, old?.PropertyCalculations, @new?.PropertyCalculations, @new?.Environments);
			}, "There was an error updating module configuration.");
		}
        public System.Collections.Generic.IEnumerable<MFiles.VAF.Configuration.ValidationFinding> ValidatePropertyCalculationsModule(Fenleno.ExtensionKit.VAF.Config.Configuration config)
        {
            // A null result from the module's Validate becomes an empty sequence.
            return 
                this.TryEnrich(
                    PropertyCalculationsModule, () =>
                        PropertyCalculationsModule.Validate(config?.PropertyCalculations) ??
                        System.Linq.Enumerable.Empty<MFiles.VAF.Configuration.ValidationFinding>()
					, "There was an error validating module configuration."
				);
		}
		/// <summary>
		/// Runs on Change events for the built-in Document object type.
		/// </summary>
		[EventHandler(MFEventHandlerType.MFAdvancedEventHandlerObjectTypeOnChange, Class = "MFBuiltInObjectTypeDocument", Event = "Change")]
		public void CalculatePropertiesOnChangeCreateEventHandler(MFiles.VAF.Common.EventHandlerEnvironment env)
		{
			// Events without an object version are ignored.
			if (env?.ObjVerEx == null)
				return;
			if (!this.React(env))
				return;

			// The module property can be null while the application is not initialized, so the
			// handler returns instead of calling into it.
			if (PropertyCalculationsModule == null) // Just in case event handlers don't unregister in time
				return;
			// Passes the transaction ID's DisplayValue and the event type, so the module can tell
			// events apart.
			PropertyCalculationsModule.EventHandler(
				this.PermanentVault,
				this.Configuration?.PropertyCalculations,
				env.ObjVerEx,
				env.CurrentUserID,
				env.CurrentTransactionID.DisplayValue,
				env.EventType
			);
		}
		/// <summary>
		/// Handles both AfterDestroy and AfterDelete for documents, and passes the TaskManager
		/// through to the module.
		/// </summary>
		[EventHandler(MFEventHandlerType.MFAdvancedEventHandlerObjectTypeOnDestroy, Class = "MFBuiltInObjectTypeDocument", Event = "AfterDestroy")]
		[EventHandler(MFEventHandlerType.MFAdvancedEventHandlerObjectTypeOnDelete, Class = "MFBuiltInObjectTypeDocument", Event = "AfterDelete")]
		public void CalculatePropertiesOnDeleteDestroyEventHandler(MFiles.VAF.Common.EventHandlerEnvironment env)
		{
			if (env?.ObjVerEx == null)
				return;
			if (!this.React(env))
				return;

			if (PropertyCalculationsModule == null) // Just in case event handlers don't unregister in time
				return;
			PropertyCalculationsModule.OnDeleteEventHandler(
				this.TaskManager,
				this.PermanentVault,
				this.Configuration?.PropertyCalculations,
				env.ObjVerEx,
				env.CurrentTransactionID.DisplayValue,
				env.EventType
			);
		}
		/// <summary>
		/// Private, unlike the other shown Initialize methods. It uses the same Enrich pattern with
		/// CreateEmailNotificationsModule.
		/// </summary>
		private void InitializeEmailNotificationsModule()
		{
			Enrich<EmailNotificationsModule>(null, CreateEmailNotificationsModule);
		}
		public void UpdateEmailNotificationsModule(
			Fenleno.ExtensionKit.VAF.Config.Configuration old,
			Fenleno.ExtensionKit.VAF.Config.Configuration @new)
		{
			// The old configuration can be null, and ?. then hands the module a null old section.
			this.TryEnrich(EmailNotificationsModule, () =>
			{
				EmailNotificationsModule.OnConfigUpdate(PermanentVault, old?.EmailNotifications, @new?.EmailNotifications, @new?.Environments);
			}, "There was an error updating module configuration.");
		}
        /// <summary>
        /// A null result from the module's Validate becomes an empty sequence.
        /// </summary>
        public System.Collections.Generic.IEnumerable<MFiles.VAF.Configuration.ValidationFinding> ValidateEmailNotificationsModule(
			Fenleno.ExtensionKit.VAF.Config.Configuration config)
        {
            return
                this.TryEnrich(
                    EmailNotificationsModule, () =>
                    EmailNotificationsModule.Validate(config?.EmailNotifications) ??
                        System.Linq.Enumerable.Empty<MFiles.VAF.Configuration.ValidationFinding>()
                    , "There was an error validating module configuration."
                );
        }
		/// <summary>
		/// Applies the same gating as the property-calculation handlers: an object version, React,
		/// then a non-null module.
		/// </summary>
		private void EmailNotificationsEventHandler(MFiles.VAF.Common.EventHandlerEnvironment env)
		{
			if (env?.ObjVerEx == null)
				return;
			if (!this.React(env))
				return;
			if (EmailNotificationsModule == null) // Just in case event handlers don't unregister in time
				return;
			// When there is no transaction ID, an empty string is passed instead of its
			// DisplayValue.
			EmailNotificationsModule.EventHandler(
				this.PermanentVault,
				this.Configuration?.EmailNotifications,
				env.ObjVerEx,
				env.CurrentUserID,
				env.CurrentTransactionID?.DisplayValue ?? string.Empty,
				env.EventType
			);
		}
		/// <summary>
		/// After base uninitialization, stops the incoming mail server owned by the email module,
		/// if there is one.
		/// </summary>
		protected override void UninitializeApplication(MFilesAPI.Vault vault)
		{
			base.UninitializeApplication(vault);

			// Reads the property once into a local, so the null check and the later use refer to
			// the same instance.
			var module = EmailNotificationsModule;
			if (module == null)
				return;

			IncomingMailServer mailServer = module.IncomingMailServer;
			if (mailServer == null)
				return;

			mailServer.Stop();
		}
		/// <summary>
		/// Passes null and CreateExtendedObjectTemplatesModule to Enrich, the same pattern as the
		/// other modules.
		/// </summary>
		public void InitializeExtendedObjectTemplatesModule()
		{
			Enrich<ExtendedObjectTemplatesModule>(null, CreateExtendedObjectTemplatesModule);
		}
		public void UpdateExtendedObjectTemplatesModule(Fenleno.ExtensionKit.VAF.Config.Configuration old, Fenleno.ExtensionKit.VAF.Config.Configuration @new)
		{
			TryEnrich(ExtendedObjectTemplatesModule, () =>
			{
				ExtendedObjectTemplatesModule.OnConfigUpdate(PermanentVault, old?.ExtendedObjectTemplates, @new?.ExtendedObjectTemplates, @new?.Environments);
			}, "There was an error updating module configuration.");
		}
        /// <summary>
        /// A null result from the module's Validate becomes an empty sequence.
        /// </summary>
        public IEnumerable<ValidationFinding> ValidateExtendedObjectTemplatesModule(Fenleno.ExtensionKit.VAF.Config.Configuration config)
        {
            return
                this.TryEnrich(
                    ExtendedObjectTemplatesModule, () =>
                        ExtendedObjectTemplatesModule.Validate(config?.ExtendedObjectTemplates) ??
                        Enumerable.Empty<ValidationFinding>()
					, "There was an error validating module configuration."
				);
		}
		/// <summary>
		/// Exposed as a workflow state action under two names, ExtendedObjectTemplates and EOT. It
		/// also handles virtual-template creation by distribution instance and the before and after
		/// finalize events for new objects.
		/// </summary>
		[StateAction("ExtendedObjectTemplates", typeof(Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates.Config.ExtendedObjectTemplatesRule))]
		[StateAction("EOT", typeof(Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates.Config.ExtendedObjectTemplatesRule))]
		[EventHandler(MFEventHandlerType.MFAdvancedEventHandlerPropertyDef, Class = "MFBuiltInPropertyDefVirtualTemplate", Event = "VirtualTemplateCreateObjectByDistributionInstance")]
		[EventHandler(MFEventHandlerType.MFAdvancedEventHandlerObjectDef, Class = "MFBuiltInObjectTypeVirtualTemplate", Event = "VirtualTemplateCreateObjectByDistributionInstance")]
		[EventHandler(MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize)]
		[EventHandler(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)]
		public void ExtendedObjectTemplatesEventHandler(MFiles.VAF.Common.EventHandlerEnvironment env)
		{
			if (env?.ObjVerEx == null)
				return;
			if (!this.React(env))
				return;

			// A null module fails the != true test, so nothing is queued. Work is queued only when
			// at least one configured rule matches the object.
			if (ExtendedObjectTemplatesModule?.Enabled != true || !Configuration.ExtendedObjectTemplates.Rules.Any(r => r.ObjectMatches(env.ObjVerEx)))
				return;

			// Security level is current user
			var taskID = this.TaskManager?.AddTask(env.Vault, TaskQueueId, ExtendedObjectTemplateTaskType, new Fenleno.ExtensionKit.Common.TaskDirectives.ExtendedObjectTemplateTaskDirective(env.ObjVer?.ObjID, env.CurrentUserID));
			// Logs the queued task ID. That ID can be null when TaskManager is null, and the trace
			// still runs in that case.
			Logger.Trace("Queued {TaskType} task {TaskID} for background execution on object {Obj} in queue {TaskQueueId}.", ExtendedObjectTemplateTaskType, taskID, Fenleno.VAF.Helpers.Extensions.MFUtilsExtensions.TryGetObjIDString(env.ObjVerEx.ObjID), TaskQueueId);
		}
		public void InitializeSqlIntegrationModule()
		{
			// Unlike the other shown modules, this passes SqlIntegrationModule_Startup as the
			// creation callback.
			Enrich<SqlIntegrationModule>(null, SqlIntegrationModule_Startup);
		}
		public void UpdateSqlIntegrationModule(Fenleno.ExtensionKit.VAF.Config.Configuration old, Fenleno.ExtensionKit.VAF.Config.Configuration @new)
		{
			// Follows the same update pattern as the other modules, passing the old and new
			// SqlIntegration sections and the new Environments.
			TryEnrich(SqlIntegrationModule, () =>
			{
				SqlIntegrationModule.OnConfigUpdate(PermanentVault, old?.SqlIntegration, @new?.SqlIntegration, @new?.Environments);
			}, "There was an error updating module configuration.");
		}
    }
}
#pragma warning restore CA1001 // Allow the VaultApplication to release these objects. Conditionally initialized for different commands.
#pragma warning restore CA1063
