/*
 * Holds the validation module's settings: rule groups of object-validation rules plus a general
 * error message. The settings are serialized by data contract and shown in the configuration
 * editor.
 */
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.Validation
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<ObjectValidationRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// The editor shows this field only when the sibling ConfigurationMode is Advanced;
        /// otherwise the default text applies.
        /// </summary>
        [DataMember(Order = 2, Name = "ErrorMessage")]
        [MultilineTextEditor(IsRequired = false, ClearOnCopy = false, DefaultValue = "Validation failed.", Label = "Error message", HelpText = "Error message to display when any condition for object is not satisfied.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public string ErrorMessage { get; set; } = "Validation failed.";

        /// <summary>
        /// Storage stays in the base class; the override only adds serialization and editor
        /// attributes.
        /// </summary>
        [DataMember(Order = 3, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, ChildName = "Group", Label = "Rule groups")]
        public override System.Collections.Generic.IEnumerable<RuleGroup<ObjectValidationRule>> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
    }
}
