/*
 * Declares no members beyond the rule-based input, and its constructors just forward rule,
 * trigger, search result and user ID to the base.
 */
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
    public class HttpIntegrationModuleExtMethodInput : RuleBasedModuleModuleExtMethodInput
    {
        public HttpIntegrationModuleExtMethodInput() : base()
        {

        }

        public HttpIntegrationModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID) : base(rule, trigger, searchResult, userID)
        {

        }
    }
}
