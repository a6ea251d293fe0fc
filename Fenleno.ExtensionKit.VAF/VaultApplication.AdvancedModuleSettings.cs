/*
 * Finds the advanced settings for a given module within the vault application's loaded
 * configuration. The one method compares the module's key with the key of each module property
 * held by this partial class, checked in a fixed order. It returns the AdvancedSettings of the
 * configuration section that belongs to the first match. Every lookup goes through the
 * null-conditional chain, so a missing configuration or section comes back as null rather than
 * raising an error. A key that matches no module property ends in an exception.
 */
using System;
using System.Data.Common;
using MFiles.VAF.Extensions;
using System.Security.Authentication;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates;
using Fenleno.ExtensionKit.VAF.Orchestrator;
using Fenleno.ExtensionKit.Modules.AutoStateTransition;
using Fenleno.ExtensionKit.Modules.PropertyCalculations;
using Fenleno.ExtensionKit.Modules.ObjectCreator;
using Fenleno.ExtensionKit.Modules.ExcelWriter;
using Fenleno.ExtensionKit.Modules.WordWriter;
using Fenleno.ExtensionKit.Modules.WordIntegration;
using Fenleno.ExtensionKit.Modules.Reporting;
using Fenleno.ExtensionKit.Modules.Versioning;
using System.Xml.XPath;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Modules.HttpIntegration;
using Fenleno.ExtensionKit.Modules.SqlIntegration;
using Fenleno.ExtensionKit.Modules.PropertyOperations;
using Fenleno.ExtensionKit.Modules.DocumentProcessing;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties;
using Fenleno.ExtensionKit.Modules.AutoProperties;
using Fenleno.ExtensionKit.Modules.ExtensionMethods;
using Fenleno.ExtensionKit.Modules.ExtendedAssignments;
using Fenleno.ExtensionKit.Modules.ExcelIntegration;
using Fenleno.ExtensionKit.Modules.EmailNotifications;
using Fenleno.ExtensionKit.Modules.DataTransfer;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync;
using Fenleno.ExtensionKit.Modules.Validator;
using Fenleno.ExtensionKit.Modules.PropertyBuilder;
using Fenleno.ExtensionKit.VAF.Orchestrator.Configuration;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions;
using Fenleno.ExtensionKit.Modules.Orchestrator.Config;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.VaultApplication;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Config;
using Fenleno.ExtensionKit.Common.Email.Config;

namespace Fenleno.ExtensionKit.VAF
{
  public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
  {
        /// <summary>
        /// Returns the advanced settings that belong to the module passed in. The checks run top to
        /// bottom and stop at the first key that is equal, so if two module properties share a key,
        /// the earlier one always wins. The result can be null even when the module is recognised,
        /// because each section is reached through the null-conditional operator. For example, if
        /// Configuration has no Validator section, passing ValidatorModule returns null.
        /// </summary>
        public Fenleno.ExtensionKit.Common.Config.Common.AdvancedModuleSettings GetAdvancedModuleConfiguration(IEKModule module)
        {
            // Comparing module?.Key instead of module.Key means a null module does not throw a
            // NullReferenceException here. Its key simply reads as null and is then compared with
            // each module property's key in turn.
            if (module?.Key == OrchestratorModule?.Key)
                return this.Configuration?.Orchestrator?.AdvancedSettings;
            if (module?.Key == ExtendedObjectTemplatesModule?.Key)
                return this.Configuration?.ExtendedObjectTemplates?.AdvancedSettings;
            if (module?.Key == ExtendedPermissionsModule?.Key)
                return this.Configuration?.ExtendedPermissions?.AdvancedSettings;
            if (module?.Key == PropertyCalculationsModule?.Key)
                return this.Configuration?.PropertyCalculations?.AdvancedSettings;
            if (module?.Key == PropertyOperationsModule?.Key)
                return this.Configuration?.PropertyOperations?.AdvancedSettings;
            if (module?.Key == DocumentProcessingModule?.Key)
                return this.Configuration?.DocumentProcessing?.AdvancedSettings;
            if (module?.Key == AutoStateTransitionModule?.Key)
                return this.Configuration?.AutoStateTransition?.AdvancedSettings;
            if (module?.Key == EmailNotificationsModule?.Key)
                return this.Configuration?.EmailNotifications?.AdvancedSettings;
            // The module property and the configuration section are named differently here.
            // AssignmentsModule takes its settings from the ExtendedAssignments section, so a
            // search by matching names would miss this pair.
            if (module?.Key == AssignmentsModule?.Key)
                return this.Configuration?.ExtendedAssignments?.AdvancedSettings;
            if (module?.Key == AutoPropertiesModule?.Key)
                return this.Configuration?.AutoProperties?.AdvancedSettings;
            if (module?.Key == AutoNumberingPropertiesModule?.Key)
                return this.Configuration?.AutoNumberingProperties?.AdvancedSettings;
            if (module?.Key == ObjectCreatorModule?.Key)
                return this.Configuration?.ObjectCreator?.AdvancedSettings;
            if (module?.Key == PropertyBuilderModule?.Key)
                return this.Configuration?.PropertyBuilder?.AdvancedSettings;
            if (module?.Key == ValidatorModule?.Key)
                return this.Configuration?.Validator?.AdvancedSettings;
            // The integration modules (SQL, HTTP, Excel, Word) each keep their own section. A
            // match on one of them returns only that module's AdvancedSettings, never settings
            // shared between modules.
            if (module?.Key == SqlIntegrationModule?.Key)
                return this.Configuration?.SqlIntegration?.AdvancedSettings;
            if (module?.Key == HttpIntegrationModule?.Key)
                return this.Configuration?.HttpIntegration?.AdvancedSettings;
            if (module?.Key == ExcelIntegrationModule?.Key)
                return this.Configuration?.ExcelIntegration?.AdvancedSettings;
            if (module?.Key == ExcelWriterModule?.Key)
                return this.Configuration?.ExcelWriter?.AdvancedSettings;
            if (module?.Key == WordIntegrationModule?.Key)
                return this.Configuration?.WordIntegration?.AdvancedSettings;
            if (module?.Key == WordWriterModule?.Key)
                return this.Configuration?.WordWriter?.AdvancedSettings;
            if (module?.Key == ExtensionMethodsModule?.Key)
                return this.Configuration?.ExtensionMethods?.AdvancedSettings;
            // The module property is called ExtendedReportingModule, but its namespace import is
            // Modules.Reporting. The configuration section used is ExtendedReporting.
            if (module?.Key == ExtendedReportingModule?.Key)
                return this.Configuration?.ExtendedReporting?.AdvancedSettings;
            if (module?.Key == DataTransferModule?.Key)
                return this.Configuration?.DataTransfer?.AdvancedSettings;
            if (module?.Key == VaultToVaultSyncModule?.Key)
                return this.Configuration?.VaultToVaultSync?.AdvancedSettings;
            // This is the last key checked. Any module added to the class needs its own check
            // somewhere in this chain, or it falls through to the exception below.
            if (module?.Key == VersioningModule?.Key)
                return this.Configuration?.Versioning?.AdvancedSettings;

            // This is reached only when no module property's key equals the given key. The
            // exception is a plain Exception, not a more specific type, so a caller that wants to
            // survive an unknown module has to catch Exception.
            throw new Exception("Unrecognized module module");
        }

    }
}
