/*
 * Adds nothing to the rule-based input: both constructors only forward to the base, passing rule,
 * trigger, search result and user ID unchanged.
 */
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
    public class ExtendedReportingModuleExtMethodInput : RuleBasedModuleModuleExtMethodInput
    {
        public ExtendedReportingModuleExtMethodInput() : base()
        {

        }

        public ExtendedReportingModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID) : base(rule, trigger, searchResult, userID)
        {

        }
    }
}
