/*
 * A rule-based input with no fields of its own; the full constructor hands rule, trigger, search
 * result and user ID straight to the base.
 */
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
    public class ExtensionMethodsModuleExtMethodInput : RuleBasedModuleModuleExtMethodInput
    {
        public ExtensionMethodsModuleExtMethodInput() : base()
        {

        }

        public ExtensionMethodsModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID) : base(rule, trigger, searchResult, userID)
        {

        }
    }
}
