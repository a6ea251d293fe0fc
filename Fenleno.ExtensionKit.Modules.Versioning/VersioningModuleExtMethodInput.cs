/*
 * Extension-method input type that adds no members of its own; both constructors only defer to the
 * rule-based base class.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Module;

namespace Fenleno.ExtensionKit.Modules.Versioning
{
    public class VersioningModuleExtMethodInput : RuleBasedModuleExtMethodInput
    {
        public VersioningModuleExtMethodInput() { }

        /// <summary>
        /// Forwards all four arguments to the base constructor unchanged and in the same order.
        /// </summary>
        public VersioningModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID) : base(rule, trigger, searchResult, userID)
        {
        }
    }
}
