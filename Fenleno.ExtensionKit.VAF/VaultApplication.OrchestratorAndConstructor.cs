/*
 * Connects the orchestrator module to configuration updates, validation and vault events, and
 * works out a single property's value at pre-calculation time. It also builds the dashboard
 * refresh command and the configuration manager, and exposes an extension method that runs one
 * rule of a trigger-based module from JSON input. The shared Configuration property feeds every
 * path. PreCalculate runs auto properties, auto numbering, property calculations and extension
 * methods in that order, writes the metadata to the file and then reads the property back. Each
 * module therefore sees the values set by the modules before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.Domain;
using MFiles.VAF.Configuration.Interfaces.Domain;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties.Config;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Config;
using Fenleno.ExtensionKit.VAF.Config.ExtensionMethods;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.ExtensionMethods;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.VAF.Orchestrator;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.Modules.PropertyCalculations;
using Fenleno.ExtensionKit.Modules.AutoProperties;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties;
using Fenleno.ExtensionKit.Modules.ExtensionMethods;
using Newtonsoft.Json;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF
{

    public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
    {
        /// <summary>
        /// Method that updates the OrchestratorModule on configuration update
        /// </summary>
        /// <param name="old">Old config</param>
        /// <param name="new">New config</param>
        public void UpdateOrchestratorModule(Config.Configuration old, Config.Configuration @new)
        {
            // Update the OrchestratorModule
            TryEnrich(OrchestratorModule, () => OrchestratorModule_OnConfigUpdate(old, @new), "There was an error updating module configuration.");
        }
        /// <summary>
        /// Method that validates the given configuration
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public IEnumerable<ValidationFinding> ValidateOrchestratorModule(Config.Configuration config)
        {
            // Validation goes through TryEnrich with its own error message, in the same way as the
            // update above.
            return TryEnrich(OrchestratorModule, () => OrchestratorModule_ValidateConfig(config), "There was an error validating module configuration.");
        }
        /// <summary>
        /// One handler serves many before and after events. env.EventType is passed on so the
        /// module can tell them apart.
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
        {
            // Events that carry no object version are dropped before React is asked whether the
            // orchestrator should respond.
            if (env?.ObjVerEx == null)
                return;

            // Check if Orchestrator has to react
            if (!React(env))
                return;

            // The module is read once into a local, so the null check and the call below use the
            // same instance.
            var module = OrchestratorModule;
            if (module == null)
                return;

            // Pass event environment to Orchestrator
            module.EventHandler(this.PermanentVault, this.Configuration?.Orchestrator, env.ObjVerEx, env.CurrentUserID, env.CurrentTransactionID?.DisplayValue, env.EventType);
        }
        /// <summary>
        /// Returns the value of property prop for the object version, or null when the property or
        /// its typed value is missing.
        /// </summary>
        public object PreCalculate(int prop, MFilesAPI.ObjVer objVer, MFilesAPI.Vault vault)
        {
            ObjVerEx objVerEx = new ObjVerEx(vault,objVer);
            int currentProp = prop;

            // Only the first version runs the rule modules; for version 1 the branch runs, for
            // version 3 the stored value is read below. A new object's value is computed here,
            // while an existing object keeps what it has.
            if ((objVerEx.Version <= 1) && (objVerEx != null))
            {
            // Configuration is read once, so all four rule lists come from the same settings.
            Config.Configuration config = this.Configuration;

            // Config AutoPropertyModule invocation in pre-calculate
            List<AutoPropertyRule> autoPropertyRules = config?.AutoProperties?.Rules?
                .Where(r => r?.Property != null && r.Property.IsIDAvailable && r.Property.ID == currentProp)
                .ToList();
            // Only rules whose property ID equals currentProp are kept; with prop 1050, a rule on
            // property 1050 runs and one on 1051 does not. A null configuration passes a null
            // list.
            AutoPropertiesModule?.ExecuteInEventHandler(objVerEx, autoPropertyRules, -1);

            // Config AutoNumberingPropertyModule invocation in pre-calculate
            List<AutoNumberingPropertyRule> autoNumberingPropertyRules = config?.AutoNumberingProperties?.Rules?
                .Where(r => r?.Property != null && r.Property.IsIDAvailable && r.Property.ID == currentProp)
                .ToList();
            // Auto numbering runs after auto properties, so it sees any values those rules set.
            AutoNumberingPropertiesModule?.ExecuteInEventHandler(objVerEx, autoNumberingPropertyRules, -1);

            // Config PropertyCalculationModule invocation in pre-calculate
            List<PropertyCalculationRule> propertyCalculationRules = config?.PropertyCalculations?.Rules?
                .Where(r => r != null && r.ExecutionMode == ExecutionMode.EventHandler
                    && r.CalculatedProp != null && r.CalculatedProp.IsIDAvailable && r.CalculatedProp.ID == currentProp)
                .ToList();
            // Property calculations are also limited to event-handler execution mode, and the
            // module is told the event is BeforeCreateNewObjectFinalize.
            PropertyCalculationsModule?.EventHandler(vault, config?.PropertyCalculations, propertyCalculationRules, objVerEx, -1, null, MFilesAPI.MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize);

            // Config ExtensionMethodsModule invocation in pre-calculate
            List<ExtensionMethodRule> extensionMethodRules = config?.ExtensionMethods?.Rules?
                .Where(r => r != null && r.ExecutionMode == ExecutionMode.EventHandler
                    && r.Property != null && r.Property.IsIDAvailable && r.Property.ID == currentProp)
                .ToList();
            // Extension methods are filtered the same way as calculations, by execution mode and
            // by target property.
            ExtensionMethodsModule?.EventHandler(vault, config?.ExtensionMethods, extensionMethodRules, objVerEx, -1, null, MFilesAPI.MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize);

            // Adding this to force update the metadata to file specific to the object and its property 
            vault.ObjectFileOperations.UpdateMetadataInFile(objVerEx.ObjVer,-1,false);

            // Getting the Pre Updated value for the given property from the ObjVerEx object
            var preUpdatedProp = objVerEx.GetProperty((MFIdentifier)currentProp);
            // If we don't find the metadata for the property returning null. or returning the value found.
            if (preUpdatedProp == null) return null;
            // Getting the TypedValue object per property.
            var typedValueObj = preUpdatedProp.TypedValue;
            // If we don't find the TypedValue then return null or return it's value.
            if (typedValueObj == null) return null;
            
            // Returning the Pre Updated Value.
            return typedValueObj.Value;
            }

            // Getting the current value for the given property of an existing object
            var currentPropValue = objVerEx.GetProperty((MFIdentifier)currentProp);
            // For an existing object no module runs; a property the object lacks gives null.
            if (currentPropValue == null) return null;
            var currentTypedValue = currentPropValue.TypedValue;
            // A property that has no typed value also gives null instead of throwing.
            if (currentTypedValue == null) return null;

            return currentTypedValue.Value;
        }
        /// <summary>
        /// Builds the dashboard command and sets validation limits before the vault starts the
        /// application.
        /// </summary>
        public VaultApplication()
        {
            // The command puts one button in the dashboard button bar that refreshes the dashboard
            // when clicked.
            refreshDashboardCommand = new CustomDomainCommand
            {
                ID = "refreshCmdButtonCommand",
                Execute = (context, operations) => operations.RefreshDashboard(),
                DisplayName = "Refresh dashboard",
                Locations = new List<ICommandLocation>
                {
                    new ButtonBarCommandLocation(0, default(CommandButtonStyle))
                }
            };
            // Configuration validation recurses at most 100 levels deep.
            this.ValidationRecursionLimit = 100;
            SetLicenseDecoder();
        }
        protected override SecureConfigurationManager<Config.Configuration> GetConfigurationManager()
        {
            // The configuration is stored under the application's full type name with the key
            // "configuration", and only system administrators can edit it.
            return new SecureConfigurationManager<Config.Configuration>(this.GetType().FullName, "configuration", SecurityAttribute.UserLevel.SystemAdmin, null);
        }
        /// <summary>
        /// Callable without vault access; it always answers with a JSON string, or an empty string
        /// in the early exits below.
        /// </summary>
        [VaultExtensionMethod("ExecuteAndCommit", RequiredVaultAccess = MFilesAPI.MFVaultAccess.MFVaultAccessNone)]
        public string ExecuteAndCommitExtensionMethod(EventHandlerEnvironment env)
        {
            // The output is created before the try, so the catch can fill Error and the same
            // object is still serialized.
            var output = new ExecuteAndCommitExtMethodOutput();
            try
            {
                // A null Input makes JsonConvert throw, and that ends up in the catch as an error
                // message.
                var input = JsonConvert.DeserializeObject<ExecuteAndCommitExtMethodInput>(env?.Input);
                // Input that deserializes to null returns an empty string, not JSON.
                if (input == null)
                    return string.Empty;

                // A module name that is unknown or not trigger-based also returns an empty string.
                var module = GetModuleByName(input.ModuleName) as ITriggerBasedModule;
                if (module == null)
                    return string.Empty;

                if (env != null)
                {
                    // The rule runs against the calling vault, identified by source and search
                    // object version strings, the rule name and the execution context.
                    CommittedRuleVaultModifications committed = module.ExecuteAndCommit(env.Vault, input.SourceObjVerString, input.VaultSearchObjVerString, input.RuleName, input.ExecutionContext, env.Type, -1);
                    // Only a true or false answer is returned: true when at least one modification
                    // was committed.
                    output.Modifications = committed?.Modifications != null && committed.Modifications.Any();
                }
            }
            catch (Exception ex)
            {
                // All nested exception messages are gathered into Error, and Modifications keeps
                // its default value.
                output.Error = OtherHelpers.GetAllExceptionMessages(ex);
            }
            return JsonConvert.SerializeObject(output);
        }
    }
}
