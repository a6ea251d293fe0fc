/*
 * Extension-method input that adds the found target objects to the rule-based input of trigger,
 * search result and user.
 */
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.ExtMethods;
using Fenleno.ExtensionKit.Module;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations
{
    public class PropertyOperationsModuleExtMethodInput : RuleBasedModuleExtMethodInput
    {
        public IEnumerable<ObjectVersion> TargetObjects { get; set; }

        public PropertyOperationsModuleExtMethodInput()
        {
        }

        public PropertyOperationsModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID, IEnumerable<ObjVerEx> targetObjects):
            base(rule, trigger, searchResult, userID)
        {
            // A null target list stays null, and null entries are dropped. The projection is lazy,
            // so ObjectVersion wrappers are built on each enumeration.
            TargetObjects = targetObjects?.Select(o => o == null ? null : new ObjectVersion(o)).Where(o => o != null);
        }
    }
}
