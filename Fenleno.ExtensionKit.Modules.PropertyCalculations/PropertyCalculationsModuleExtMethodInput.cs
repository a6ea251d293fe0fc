/*
 * Extends the rule-based method input with a trigger match type, so one object carries the rule,
 * trigger object, search result, user ID and how the trigger matched.
 */
namespace Fenleno.ExtensionKit.Modules.PropertyCalculations
{
    using MFiles.VAF.Common;
    using Fenleno.ExtensionKit.Modules.PropertyCalculations.Triggers;

    /// <summary>
    /// A simple extension of the RuleBasedModuleExtMethodInput class with properties for the property calculations module
    /// </summary>
    public class PropertyCalculationsModuleExtMethodInput : Fenleno.ExtensionKit.Module.RuleBasedModuleExtMethodInput
    {
        /// <summary>
        /// Leaves TriggerMatchType at its enum default, so callers using this constructor must set
        /// it themselves.
        /// </summary>
        public PropertyCalculationsModuleExtMethodInput()
        {

        }

        /// <summary>
        /// The base constructor stores the rule, trigger, search result and user ID before
        /// TriggerMatchType is assigned.
        /// </summary>
        public PropertyCalculationsModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID,
             TriggerMatchType triggerMatchType)
            : base(rule, trigger, searchResult, userID)
        {
            TriggerMatchType = triggerMatchType;
        }


        /// <summary>
        /// Has a public setter, so the value can change after construction.
        /// </summary>
        public TriggerMatchType TriggerMatchType { get; set; }
    }
}
