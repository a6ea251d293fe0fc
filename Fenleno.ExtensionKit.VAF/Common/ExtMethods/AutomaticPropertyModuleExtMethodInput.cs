/*
 * Carries property IDs, the triggering object's version and a user ID. The parameterless
 * constructor leaves UserID at -1 and the other fields null.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
    public class AutomaticPropertyModuleExtMethodInput
    {
        public IEnumerable<int> Properties { get; set; }
        public ObjectVersion TriggerObject { get; set; }
        public int UserID { get; set; } = -1;

        public AutomaticPropertyModuleExtMethodInput()
        {
        }

        public AutomaticPropertyModuleExtMethodInput(IEnumerable<MFIdentifier> properties, ObjVerEx trigger, int userID)
        {
            // Drops null identifiers and those whose ID is not available, and a null list keeps
            // Properties null. The LINQ query is deferred, so it runs again each time Properties
            // is enumerated.
            Properties = properties?.Where(p => p != null && p.IsIDAvailable).Select(p => p.ID);
            TriggerObject = trigger == null ? null : new ObjectVersion(trigger);
            UserID = userID;
        }
    }
}
