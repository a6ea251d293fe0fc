/*
 * Extends the rule-based input with the versions of target objects. The other constructor
 * arguments go unchanged to the base constructor.
 */
using MFiles.VAF.Common;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
    public class CopyPropertiesModuleExtMethodInput : RuleBasedModuleModuleExtMethodInput
    {
        public IEnumerable<ObjectVersion> TargetObjects { get; set; }

        public CopyPropertiesModuleExtMethodInput() : base()
        {

        }

        public CopyPropertiesModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID, IEnumerable<ObjVerEx> targetObjects) : base(rule, trigger, searchResult, userID)
        {
            // Null entries are dropped and a null list stays null. The query is deferred, so it
            // builds new ObjectVersion objects on each enumeration.
            TargetObjects = targetObjects?.Select(o => o != null ? new ObjectVersion(o) : null).Where(o => o != null);
        }
    }
}
