/*
 * Input for a state-based module extension method. It carries the object, state and user IDs, each
 * -1 when unset, along with the names of the rules to run.
 */
using System.Collections.Generic;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.ExtensionMethods
{
    public class StateBasedModuleExtMethodInput
    {
        private int stateID = -1;
        public int StateID { get { return this.stateID; } set { this.stateID = value; } }

        private int objectID = -1;
        public int ObjectID { get { return this.objectID; } set { this.objectID = value; } }

        private int objectType = -1;
        public int ObjectType { get { return this.objectType; } set { this.objectType = value; } }

        private int userID = -1;
        public int UserID { get { return this.userID; } set { this.userID = value; } }

        private IEnumerable<string> rules;
        public IEnumerable<string> Rules { get { return this.rules; } set { this.rules = value; } }

        public StateBasedModuleExtMethodInput() { }

        /// <summary>
        /// Parameter order differs from the property order: object ID comes first, then object type
        /// and state ID. Rules are stored as given, so a null stays null.
        /// </summary>
        public StateBasedModuleExtMethodInput(int objectID, int objectType, int stateID, int userID, IEnumerable<string> rules)
        {
            this.StateID = stateID;
            this.Rules = rules;
            this.ObjectID = objectID;
            this.ObjectType = objectType;
            this.UserID = userID;
        }
    }
}
