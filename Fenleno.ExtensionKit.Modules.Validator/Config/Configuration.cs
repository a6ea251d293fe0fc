/*
 * Holds the validator module's stored settings: a fallback error message and the list of rule
 * groups, on top of the shared trigger-based module configuration. The RuleGroups override keeps
 * no state of its own; it only attaches editor and data-member metadata and passes reads and
 * writes to the base class.
 */
using MFiles.VAF.Configuration;

using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.Validator.Config
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<ObjectValidationRuleGroup, ObjectValidationRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// The initial text matches the editor's DefaultValue, so a newly constructed configuration
        /// and the editor default show the same message.
        /// </summary>
        private string _errorMessage = "Validation failed.";

        /// <summary>
        /// Parameter to specify the Error message.
        /// </summary>
        [DataMember(Order = 2, Name = "ErrorMessage")]
        [MultilineTextEditor(IsRequired = false, ClearOnCopy = false, DefaultValue = "Validation failed.", Label = "Error message", HelpText = "Error message to display when any condition for object is not satisfied.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public string ErrorMessage
        {
            get => _errorMessage;
            set => _errorMessage = value;
        }

        /// <summary>
        /// Order 3 places rule groups after ErrorMessage (Order 2) when serialized. Because storage
        /// stays in the base class, code that reads base.RuleGroups sees the same list.
        /// </summary>
        [DataMember(Order = 3, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, ChildName = "Group", Label = "Rule groups")]
        public override List<ObjectValidationRuleGroup> RuleGroups
        {
            get => base.RuleGroups;
            set => base.RuleGroups = value;
        }
    }
}
