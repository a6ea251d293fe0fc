/*
 * Holds the inputs a rule-based extension method receives for extended reporting: a rule,
 * triggering object, search result and user ID, all passed to the base input.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Module;

namespace Fenleno.ExtensionKit.Modules.Reporting
{
    public class ExtendedReportingModuleExtMethodInput : RuleBasedModuleExtMethodInput
    {
        public ExtendedReportingModuleExtMethodInput()
        {
        }

        public ExtendedReportingModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID)
            : base(rule, trigger, searchResult, userID)
        {
        }
    }
}
