/*
 * Has no fields of its own; both constructors defer to the rule-based input, the full one passing
 * rule, trigger, search result and user ID.
 */
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
    public class VersioningModuleExtMethodInput : RuleBasedModuleModuleExtMethodInput
    {
        public VersioningModuleExtMethodInput() : base()
        {

        }

        public VersioningModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID) : base(rule, trigger, searchResult, userID)
        {

        }
    }
}
