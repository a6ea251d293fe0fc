/*
 * Carries an object's ID and type, a state ID, a user ID and a set of rule strings as one input
 * record.
 */
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Module
{
    public class StateBasedModuleExtMethodInput
    {
        /// <summary>
        /// All four int properties start at -1 unless a constructor or setter assigns them.
        /// </summary>
        public int StateID { get; set; } = -1;

        public int ObjectID { get; set; } = -1;

        public int ObjectType { get; set; } = -1;

        public int UserID { get; set; } = -1;

        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        public IEnumerable<string> Rules { get; set; }

        public StateBasedModuleExtMethodInput() { }

        /// <summary>
        /// Parameters run object, type, state, user, unlike the property order, so positional
        /// callers must match this sequence.
        /// </summary>
        public StateBasedModuleExtMethodInput(int objectID, int objectType, int stateID, int userID, IEnumerable<string> rules)
        {
            StateID = stateID;

            ObjectType = objectType;

            ObjectID = objectID;

            UserID = userID;

            Rules = rules;
        }
    }
}
