/*
 * Input for a property-module extension method, made up of property IDs, the triggering object as
 * an ObjectVersion, and a user ID that defaults to -1.
 */
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.ExtensionMethods
{
    public class AutomaticPropertyModuleExtMethodInput
    {
        public IEnumerable<int> Properties { get; set; }
        public ObjectVersion TriggerObject { get; set; }
        private int userID = -1;
        public int UserID { get { return this.userID; } set { this.userID = value; } }

        public AutomaticPropertyModuleExtMethodInput()
        {
        }

        public AutomaticPropertyModuleExtMethodInput(IEnumerable<MFIdentifier> properties, ObjVerEx trigger, int userID)
        {
            // Drops null identifiers and those without an available ID. The query is lazy, so it
            // runs again on each enumeration, and null input leaves Properties null.
            this.Properties = properties?.Where(p => p != null && p.IsIDAvailable).Select(p => p.ID);
            this.TriggerObject = trigger != null ? new ObjectVersion(trigger) : null;
            this.UserID = userID;
        }
    }
}
