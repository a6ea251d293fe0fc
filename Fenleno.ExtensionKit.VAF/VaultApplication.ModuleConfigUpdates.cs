using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties.Config;
using Fenleno.ExtensionKit.VAF.Config.ExtensionMethods;
using Fenleno.ExtensionKit.Modules.PropertyBuilder.Config;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Config;
using AutomaticPropertyModuleExtMethodInput = Fenleno.ExtensionKit.Common.ExtensionMethods.AutomaticPropertyModuleExtMethodInput;
using Configuration = Fenleno.ExtensionKit.VAF.Config.Configuration;
using EventHandlerEnvironment = MFiles.VAF.Common.EventHandlerEnvironment;

namespace Fenleno.ExtensionKit.VAF
{
    /// <summary>
    /// Main entry point for the M-Files Vault Application Framework (VAF) extension.
    /// </summary>
    public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
    {
        #region Module_Methods
        /// <summary>
        /// Updates the Extension Methods module's vault reference and configuration.
        /// </summary>
        /// <param name="oldConfiguration">The previous configuration.</param>
        /// <param name="newConfiguration">The newly applied configuration.</param>
        private void ExtensionMethodsModule_OnConfigUpdate(Configuration oldConfiguration, Configuration newConfiguration)
        {
            // Each module receives the shared Environments section of the new configuration, not
            // of the old one. If the module was never created, the update is skipped without
            // error. A null old configuration, as on a first load, passes null as the module's
            // previous settings.
            ExtensionMethodsModule?.OnConfigUpdate(this.PermanentVault, oldConfiguration?.ExtensionMethods, newConfiguration?.ExtensionMethods, newConfiguration?.Environments);
        }

        /// <summary>
        /// Validates the Extension Methods module's portion of the configuration update.
        /// </summary>
        /// <param name="newConfiguration">The proposed new configuration.</param>
        /// <returns>All validation findings from the Extension Methods module.</returns>
        private IEnumerable<ValidationFinding> ExtensionMethodsModule_ValidateConfig(Configuration newConfiguration)
        {
            // When the module instance is null this returns null, not an empty sequence. Callers
            // that combine findings from several modules must handle a null result.
            return ExtensionMethodsModule?.Validate(newConfiguration?.ExtensionMethods);
        }

        /// <summary>
        /// Updates the Orchestrator module's vault reference and configuration.
        /// </summary>
        /// <param name="oldConfiguration">The previous configuration.</param>
        /// <param name="newConfiguration">The newly applied configuration.</param>
        private void OrchestratorModule_OnConfigUpdate(Configuration oldConfiguration, Configuration newConfiguration)
        {
            // Passes the orchestrator's old and new sections along with the new environments, so
            // the module can compare them itself.
            OrchestratorModule?.OnConfigUpdate(this.PermanentVault, oldConfiguration?.Orchestrator, newConfiguration?.Orchestrator, newConfiguration?.Environments);
        }

        /// <summary>
        /// Validates the Orchestrator module's portion of the configuration update.
        /// </summary>
        /// <param name="newConfiguration">The proposed new configuration.</param>
        /// <returns>All validation findings from the Orchestrator module.</returns>
        private IEnumerable<ValidationFinding> OrchestratorModule_ValidateConfig(Configuration newConfiguration)
        {
            // Returns null when the Orchestrator module is absent. A null new configuration passes
            // a null section to Validate.
            return OrchestratorModule?.Validate(newConfiguration?.Orchestrator);
        }

        /// <summary>
        /// Updates the Auto Properties module's vault reference and configuration.
        /// </summary>
        /// <param name="oldConfiguration">The previous configuration.</param>
        /// <param name="newConfiguration">The newly applied configuration.</param>
        private void AutoPropertiesModule_OnConfigUpdate(Configuration oldConfiguration, Configuration newConfiguration)
        {
            // The permanent vault is passed in on every update, so the module always works against
            // the application's long-lived vault reference.
            AutoPropertiesModule?.OnConfigUpdate(this.PermanentVault, oldConfiguration?.AutoProperties, newConfiguration?.AutoProperties, newConfiguration?.Environments);
        }

        /// <summary>
        /// Validates the Auto Properties module's portion of the configuration update.
        /// </summary>
        /// <param name="newConfiguration">The proposed new configuration.</param>
        /// <returns>All validation findings from the Auto Properties module.</returns>
        private IEnumerable<ValidationFinding> AutoPropertiesModule_ValidateConfig(Configuration newConfiguration)
        {
            // Returns null when the Auto Properties module is absent.
            return AutoPropertiesModule?.Validate(newConfiguration?.AutoProperties);
        }

        /// <summary>
        /// Updates the Property Operations module's vault reference and configuration.
        /// </summary>
        /// <param name="oldConfiguration">The previous configuration.</param>
        /// <param name="newConfiguration">The newly applied configuration.</param>
        private void PropertyOperationsModule_OnConfigUpdate(Configuration oldConfiguration, Configuration newConfiguration)
        {
            PropertyOperationsModule?.OnConfigUpdate(this.PermanentVault, oldConfiguration?.PropertyOperations, newConfiguration?.PropertyOperations, newConfiguration?.Environments);
        }

        /// <summary>
        /// Validates the Property Operations module's portion of the configuration update.
        /// </summary>
        /// <param name="newConfiguration">The proposed new configuration.</param>
        /// <returns>All validation findings from the Property Operations module.</returns>
        private IEnumerable<ValidationFinding> PropertyOperationsModule_ValidateConfig(Configuration newConfiguration)
        {
            // Returns null when the Property Operations module is absent.
            return PropertyOperationsModule?.Validate(newConfiguration?.PropertyOperations);
        }

        /// <summary>
        /// Updates the Document Processing module's vault reference and configuration.
        /// </summary>
        /// <param name="oldConfiguration">The previous configuration.</param>
        /// <param name="newConfiguration">The newly applied configuration.</param>
        private void DocumentProcessingModule_OnConfigUpdate(Configuration oldConfiguration, Configuration newConfiguration)
        {
            DocumentProcessingModule?.OnConfigUpdate(this.PermanentVault, oldConfiguration?.DocumentProcessing, newConfiguration?.DocumentProcessing, newConfiguration?.Environments);
        }

        /// <summary>
        /// Validates the Document Processing module's portion of the configuration update.
        /// </summary>
        /// <param name="newConfiguration">The proposed new configuration.</param>
        /// <returns>All validation findings from the Document Processing module.</returns>
        private IEnumerable<ValidationFinding> DocumentProcessingModule_ValidateConfig(Configuration newConfiguration)
        {
            // Returns null when the Document Processing module is absent.
            return DocumentProcessingModule?.Validate(newConfiguration?.DocumentProcessing);
        }

        /// <summary>
        /// Updates the Object Creator module's vault reference and configuration.
        /// </summary>
        /// <param name="oldConfiguration">The previous configuration.</param>
        /// <param name="newConfiguration">The newly applied configuration.</param>
        private void ObjectCreatorModule_OnConfigUpdate(Configuration oldConfiguration, Configuration newConfiguration)
        {
            ObjectCreatorModule?.OnConfigUpdate(this.PermanentVault, oldConfiguration?.ObjectCreator, newConfiguration?.ObjectCreator, newConfiguration?.Environments);
        }

        /// <summary>
        /// Validates the Object Creator module's portion of the configuration update.
        /// </summary>
        /// <param name="newConfiguration">The proposed new configuration.</param>
        /// <returns>All validation findings from the Object Creator module.</returns>
        private IEnumerable<ValidationFinding> ObjectCreatorModule_ValidateConfig(Configuration newConfiguration)
        {
            // Returns null when the Object Creator module is absent.
            return ObjectCreatorModule?.Validate(newConfiguration?.ObjectCreator);
        }

        /// <summary>
        /// Updates the Property Builder module's vault reference and configuration.
        /// </summary>
        /// <param name="oldConfiguration">The previous configuration.</param>
        /// <param name="newConfiguration">The newly applied configuration.</param>
        private void PropertyBuilderModule_OnConfigUpdate(Configuration oldConfiguration, Configuration newConfiguration)
        {
            PropertyBuilderModule?.OnConfigUpdate(this.PermanentVault, oldConfiguration?.PropertyBuilder, newConfiguration?.PropertyBuilder, newConfiguration?.Environments);
        }

        /// <summary>
        /// Validates the Property Builder module's portion of the configuration update.
        /// </summary>
        /// <param name="newConfiguration">The proposed new configuration.</param>
        /// <returns>All validation findings from the Property Builder module.</returns>
        private IEnumerable<ValidationFinding> PropertyBuilderModule_ValidateConfig(Configuration newConfiguration)
        {
            // Returns null when the Property Builder module is absent.
            return PropertyBuilderModule?.Validate(newConfiguration?.PropertyBuilder);
        }

        /// <summary>
        /// Updates the Validator module's vault reference and configuration.
        /// </summary>
        /// <param name="oldConfiguration">The previous configuration.</param>
        /// <param name="newConfiguration">The newly applied configuration.</param>
        private void ValidatorModule_OnConfigUpdate(Configuration oldConfiguration, Configuration newConfiguration)
        {
            ValidatorModule?.OnConfigUpdate(this.PermanentVault, oldConfiguration?.Validator, newConfiguration?.Validator, newConfiguration?.Environments);
        }

        /// <summary>
        /// Validates the Validator module's portion of the configuration update.
        /// </summary>
        /// <param name="newConfiguration">The proposed new configuration.</param>
        /// <returns>All validation findings from the Validator module.</returns>
        private IEnumerable<ValidationFinding> ValidatorModule_ValidateConfig(Configuration newConfiguration)
        {
            // Returns null when the Validator module is absent.
            return ValidatorModule?.Validate(newConfiguration?.Validator);
        }
        #endregion

        #region Extension_Methods

        #region ExtMethods
        /// <summary>
        /// Creates a deferred evaluation of the macro properties rule extension method.
        /// </summary>
        /// <param name="e">The event handler environment for the current evaluation context.</param>
        /// <returns>A function returning the computed property value.</returns>
        private Func<string> CreateMacroPropertiesRuleHandler(EventHandlerEnvironment e)
        {
            // The handler is not run here. The environment is captured and the work happens only
            // when the returned function is invoked, so any failure surfaces at that later call.
            return () => MacroPropertiesRuleExtensionMethodHandler(e);
        }

        /// <summary>
        /// Creates a deferred evaluation of the Property Builder rule extension method.
        /// </summary>
        /// <param name="e">The event handler environment for the current evaluation context.</param>
        /// <returns>A function returning the computed property value.</returns>
        private Func<string> CreatePropertyBuilderRuleHandler(EventHandlerEnvironment e)
        {
            // The captured environment is used as it is at invocation time. Invoking the function
            // more than once re-runs the builder each time.
            return () => PropertyBuilderRuleExtensionMethodHandler(e);
        }
        #endregion

        #region ExtMethodsHelp_Methods
        /// <summary>
        /// Determines whether the property of a given <see cref="AutoPropertyRule"/> is among the input's properties.
        /// </summary>
        /// <param name="rule">The auto-property rule to inspect.</param>
        /// <param name="context">The extension method input.</param>
        /// <returns><c>true</c> if the rule's property is available and contained in the input's properties.</returns>
        private bool IsAutoPropertyRuleAffected(AutoPropertyRule rule, AutomaticPropertyModuleExtMethodInput context)
        {
            var property = rule.Property;
            // A rule whose property is unset, or whose property reference cannot yet give an ID,
            // is treated as unaffected rather than throwing. A misconfigured rule is therefore
            // skipped silently instead of failing the whole extension call.
            if (property != null && property.IsIDAvailable)
            {
                // Any property ID present in the input's list matches, so a rule counts as
                // affected even when several properties are supplied at once. Duplicate IDs in the
                // list do not change the result.
                return context.Properties.Contains(rule.Property.ID);
            }
            return false;
        }

        /// <summary>
        /// Determines whether the property of a given <see cref="AutoPropertyBuilderRule"/> is among the input's properties.
        /// </summary>
        /// <param name="rule">The property builder rule to inspect.</param>
        /// <param name="context">The extension method input.</param>
        /// <returns><c>true</c> if the rule's property is available and contained in the input's properties.</returns>
        private bool IsPropertyBuilderRuleAffected(AutoPropertyBuilderRule rule, AutomaticPropertyModuleExtMethodInput context)
        {
            var property = rule.Property;
            // A property builder rule without a resolvable property ID never reports itself as
            // affected.
            if (property != null && property.IsIDAvailable)
            {
                // The check mirrors the auto-property check, so the two kinds of rule decide
                // "affected" the same way. A change to one should be made to the other.
                return context.Properties.Contains(rule.Property.ID);
            }
            return false;
        }
        #endregion

        #region AutomaticPropertyRules_Methods
        /// <summary>
        /// Determines whether a given <see cref="AutoPropertyRule"/> should trigger recalculation.
        /// </summary>
        /// <param name="rule">The auto-property rule to inspect.</param>
        /// <param name="targetPropertyId">The ID of the trigger property.</param>
        /// <returns><c>true</c> if the rule's property matches the trigger property.</returns>
        private bool EvaluateAutoPropertyRule(AutoPropertyRule rule, int targetPropertyId)
        {
            // A null rule is tolerated here, unlike in the "affected" checks above, which
            // dereference the rule directly. There, a null rule would throw.
            var property = rule?.Property;
            if (property != null && property.IsIDAvailable)
            {
                // The rule matches only on exact equality with the single trigger ID. There is no
                // matching on groups or ranges of properties.
                return rule.Property.ID == targetPropertyId;
            }
            return false;
        }

        /// <summary>
        /// Determines whether a given <see cref="AutoNumberingPropertyRule"/> should trigger recalculation.
        /// </summary>
        /// <param name="rule">The auto-numbering rule to inspect.</param>
        /// <param name="targetPropertyId">The ID of the trigger property.</param>
        /// <returns><c>true</c> if the rule's property matches the trigger property.</returns>
        private bool EvaluateAutoNumberingPropertyRule(AutoNumberingPropertyRule rule, int targetPropertyId)
        {
            // A null rule, a missing property, or an unresolvable property ID all yield false, so
            // the caller can filter a rule list without pre-checking it.
            var property = rule?.Property;
            if (property != null && property.IsIDAvailable)
            {
                return rule.Property.ID == targetPropertyId;
            }
            return false;
        }

        /// <summary>
        /// Determines whether a given <see cref="PropertyCalculationRule"/> should trigger recalculation.
        /// </summary>
        /// <param name="rule">The property-calculation rule to inspect.</param>
        /// <param name="targetPropertyId">The ID of the trigger property.</param>
        /// <returns><c>true</c> if the rule is event-driven and its calculated property matches the trigger property.</returns>
        private bool EvaluatePropertyCalculationRule(PropertyCalculationRule rule, int targetPropertyId)
        {
            // Only event-driven calculation rules can be triggered by a property change. Rules in
            // any other execution mode return false here even when their calculated property
            // matches the trigger.
            if (rule != null && rule.ExecutionMode == ExecutionMode.EventHandler)
            {
                var property = rule.CalculatedProp;
                if (property != null && property.IsIDAvailable)
                {
                    // The match is made on the calculated (output) property, not on any input
                    // property of the calculation. A change to an input property alone does not
                    // select the rule here.
                    return rule.CalculatedProp.ID == targetPropertyId;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether a given <see cref="ExtensionMethodRule"/> should trigger recalculation.
        /// </summary>
        /// <param name="rule">The extension-method rule to inspect.</param>
        /// <param name="targetPropertyId">The ID of the trigger property.</param>
        /// <returns><c>true</c> if the rule is event-driven and its property matches the trigger property.</returns>
        private bool EvaluateExtensionMethodRule(ExtensionMethodRule rule, int targetPropertyId)
        {
            // As with calculation rules, only event-driven extension-method rules are selected.
            // Other execution modes are left to whatever runs them outside property events.
            if (rule != null && rule.ExecutionMode == ExecutionMode.EventHandler)
            {
                var property = rule.Property;
                if (property != null && property.IsIDAvailable)
                {
                    return rule.Property.ID == targetPropertyId;
                }
            }
            return false;
        }
        #endregion
        #endregion
    }
}
