/*
 * Extends the rule-based input with a trigger match type. The constructor passes rule, trigger,
 * search result and user ID to the base constructor and keeps only the match type itself.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.CalculatedProperties.Triggers;

namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
	public class CalculatedPropertiesModuleExtMethodInput : RuleBasedModuleModuleExtMethodInput
    {
        public TriggerMatchType TriggerMatchType { get; set; }

        public CalculatedPropertiesModuleExtMethodInput() : base()
        {

        }

        public CalculatedPropertiesModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID, TriggerMatchType triggerMatchType) : base(rule, trigger, searchResult, userID)
        {
            TriggerMatchType = triggerMatchType;
        }
    }
}
