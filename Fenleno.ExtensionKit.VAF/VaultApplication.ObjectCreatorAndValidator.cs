/*
 * Connects the document processing, object creator, property builder, validator and extended
 * assignments modules to VaultApplication. Initialize methods build a module through Enrich with
 * its Create factory. Update methods pass the old and new configuration to the module's
 * OnConfigUpdate inside TryEnrich. Validate methods give the module only its own configuration
 * section, also inside TryEnrich. Each event handler returns early unless React accepts the
 * environment and the module exists, then calls the module with the permanent vault, its
 * configuration section and the event's object version and user.
 */
using MFiles.VAF.Extensions;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration.AdminConfigurations;
using Fenleno.ExtensionKit.Modules.DocumentProcessing;
using Fenleno.ExtensionKit.Modules.ObjectCreator;
using Fenleno.ExtensionKit.Modules.PropertyBuilder;
using Fenleno.ExtensionKit.Modules.Validator;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.VAF.Config;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Common.ExtensionMethods;
using Fenleno.ExtensionKit.Modules.ExtendedAssignments;

namespace Fenleno.ExtensionKit.VAF
{
    public partial class VaultApplication : VaultApplicationWithScheduledRules<Fenleno.ExtensionKit.VAF.Config.Configuration>
	{
        #region Document Processing

        private void DocumentProcessingEventHandler(EventHandlerEnvironment env)
        {

            // React runs before any null check on env here, unlike the object creator and
            // validator handlers, which test env first.
            if (!this.React(env))
                return;
            // The property pattern also returns when the module is null, so the later member calls
            // can rely on it.
            if (DocumentProcessingModule is not { Enabled: true })
                return;
            // Only state-entering events go on; a null env or ObjVerEx also returns here.
            if (env?.ObjVerEx is not { IsEnteringState: true })
                return;
            // ToList evaluates the configured rules once, so the emptiness check and the module
            // call see the same rules.
            List<Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.DocumentProcessingRule> documentProcessingRules = DocumentProcessingModule.GetConfiguredRules(env.ObjVerEx)?.ToList();
            if (documentProcessingRules is null || !documentProcessingRules.Any())
                return;

            // Runs before the module handler, and only when at least one rule matched. If the
            // vault or its file operations object is null, the null-conditional operators skip the
            // update without an error.
            env.Vault?.ObjectFileOperations?.UpdateMetadataInFile(env.ObjVer, -1, false);

            // Hands over the matched rules, so the module receives the rule list already chosen
            // above.
            DocumentProcessingModule.EventHandler(this.PermanentVault, this.Configuration?.DocumentProcessing, documentProcessingRules, env.ObjVerEx, env.CurrentUserID, env.CurrentTransactionID?.DisplayValue, env.EventType);
        }
        #endregion

        #region Object Creator

        public void InitializeObjectCreatorModule() => this.Enrich<ObjectCreatorModule>(null, CreateObjectCreatorModule);

        /// <summary>
        /// Errors from the update go through TryEnrich with the update message.
        /// </summary>
        public void UpdateObjectCreatorModule(Fenleno.ExtensionKit.VAF.Config.Configuration old, Fenleno.ExtensionKit.VAF.Config.Configuration @new) => this.TryEnrich(ObjectCreatorModule, () =>
        {
            ObjectCreatorModule_OnConfigUpdate(old, @new);
        }, "There was an error updating module configuration.");

        public IEnumerable<ValidationFinding> ValidateObjectCreatorModule(Fenleno.ExtensionKit.VAF.Config.Configuration config) => this.TryEnrich(ObjectCreatorModule, () => ObjectCreatorModule.Validate(config.ObjectCreator), "There was an error validating module configuration.");

        /// <summary>
        /// Unlike document processing and property builder, this handler checks only that the
        /// module exists, not whether it is enabled.
        /// </summary>
        private void ObjectCreatorEventHandler(EventHandlerEnvironment env)
        {
            if (env?.ObjVerEx is null)
                return;
            if (!this.React(env))
                return;
            if (ObjectCreatorModule is null)
                return;

            ObjectCreatorModule.EventHandler(this.PermanentVault, this.Configuration?.ObjectCreator, env.ObjVerEx, env.CurrentUserID, env.CurrentTransactionID?.DisplayValue, env.EventType);
        }


        #endregion

        #region Property Builder

        public void InitializePropertyBuilderModule() => this.Enrich<PropertyBuilderModule>(null, CreatePropertyBuilderModule);

        public void UpdatePropertyBuilderModule(Fenleno.ExtensionKit.VAF.Config.Configuration old, Fenleno.ExtensionKit.VAF.Config.Configuration @new) => this.TryEnrich(PropertyBuilderModule, () =>
        {
            PropertyBuilderModule_OnConfigUpdate(old, @new);
        }, "There was an error updating module configuration.");

        public IEnumerable<ValidationFinding> ValidatePropertyBuilderModule(Fenleno.ExtensionKit.VAF.Config.Configuration config) => this.TryEnrich(PropertyBuilderModule, () => PropertyBuilderModule.Validate(config.PropertyBuilder), "There was an error validating module configuration.");

        private void PropertyBuilderEventHandler(EventHandlerEnvironment env)
        {
            if (!this.React(env))
                return;
            if (!(PropertyBuilderModule is { Enabled: true }))
                return;

            // Rules may arrive as null when the configuration or its PropertyBuilder section is
            // null.
            PropertyBuilderModule.ExecuteInEventHandler(env.ObjVerEx, this.Configuration?.PropertyBuilder?.Rules, env.CurrentUserID);
        }

        [VaultExtensionMethod("SqlPropertyBuilderRule", RequiredVaultAccess = MFVaultAccess.MFVaultAccessNone)]
        public string PropertyBuilderRuleExtensionMethod(EventHandlerEnvironment env) => this.Enrich(PropertyBuilderModule, () => PropertyBuilderRuleExtensionMethodHandler(env));

        private string PropertyBuilderRuleExtensionMethodHandler(EventHandlerEnvironment env)
        {
            // Returns an empty string instead of throwing when the JSON deserializes to null, for
            // example the input text "null".
            var input = JsonConvert.DeserializeObject<AutomaticPropertyModuleExtMethodInput>(env.Input);
            if (input == null)
                return "";

            // Keeps rules whose property has an available ID listed in the input. With Properties
            // [1020], a rule on property 1020 stays and rules on other properties are dropped. The
            // trailing ! only silences nullable warnings.
            var autoPropsRules = this.Configuration?.PropertyBuilder?.Rules?.Where(r => r.Property != null && r.Property.IsIDAvailable && input.Properties.Contains(r.Property.ID))?.ToList()!;
            if (autoPropsRules == null || !autoPropsRules.Any())
                return "";

            ObjVerEx objVer = Fenleno.ExtensionKit.Common.ExtensionMethods.ObjectVersion.ToObjVerEx(input.TriggerObject, env.Vault);
            // A null module gives false rather than throwing.
            bool result = PropertyBuilderModule?.ExecuteRules(objVer, -1, autoPropsRules) ?? false;

            // bool.ToString yields "True" or "False", so callers receive one of those two strings
            // or an empty string.
            return result.ToString();
        }

        #endregion

        #region Validator Module

        public void InitializeValidatorModule() => this.Enrich<Fenleno.ExtensionKit.Modules.Validator.ValidatorModule>(null, CreateValidatorModule);

        public void UpdateValidatorModule(Fenleno.ExtensionKit.VAF.Config.Configuration old, Fenleno.ExtensionKit.VAF.Config.Configuration @new) => this.TryEnrich(ValidatorModule, () =>
        {
            ValidatorModule_OnConfigUpdate(old, @new);
        }, "There was an error updating module configuration.");

        public IEnumerable<ValidationFinding> ValidateValidatorModule(Fenleno.ExtensionKit.VAF.Config.Configuration config) => this.TryEnrich(ValidatorModule, () => ValidatorModule.Validate(config.Validator), "There was an error validating module configuration.");

        private void ValidatorEventHandler(EventHandlerEnvironment env)
        {
            // Same gating as the object creator handler: env, then React, then module presence.
            if (env?.ObjVerEx is null)
                return;
            if (!this.React(env))
                return;
            if (ValidatorModule is null)
                return;

            ValidatorModule.EventHandler(this.PermanentVault, this.Configuration?.Validator, env.ObjVerEx, env.CurrentUserID, env.CurrentTransactionID?.DisplayValue, env.EventType);
        }

        #endregion 

        #region Extended Assignments
        /// <summary>
        /// Only initialization of this module appears in this part of the class.
        /// </summary>
        public void InitializeExtendedAssignmentsModule() => this.Enrich<ExtendedAssignmentsModule>(null, CreateExtendedAssignmentsModule);

        #endregion
	}
}
