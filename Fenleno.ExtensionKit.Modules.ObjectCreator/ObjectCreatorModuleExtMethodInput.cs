/*
 * Gives the object creator module its own input type; it adds no members to
 * RuleBasedModuleExtMethodInput, and both constructors pass their arguments unchanged to the base.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.ExtensionMethods;
using Fenleno.ExtensionKit.Module;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator
{
    public class ObjectCreatorModuleExtMethodInput : RuleBasedModuleExtMethodInput
    {

        public ObjectCreatorModuleExtMethodInput() : base() { }

        public ObjectCreatorModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID) 
            : base(rule, trigger, searchResult, userID) { }

    }
}
