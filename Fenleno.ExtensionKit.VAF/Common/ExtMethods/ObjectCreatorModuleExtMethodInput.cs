/*
 * Only forwards to the rule-based input: rule, trigger, search result and user ID go to the base
 * constructor, and nothing else is stored.
 */
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
    public class ObjectCreatorModuleExtMethodInput : RuleBasedModuleModuleExtMethodInput
    {
        public ObjectCreatorModuleExtMethodInput() : base()
        {

        }

        public ObjectCreatorModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID) : base(rule, trigger, searchResult, userID)
        {

        }
    }
}
