/*
 * Carries the state, object, object type and user IDs for a state-based module's extension method.
 */
namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
    public class StateBasedModuleExtMethodInput
    {
        /// <summary>
        /// Each ID keeps -1 until set.
        /// </summary>
        public int StateID { set; get; } = -1;
        public int ObjectID { set; get; } = -1;
        public int ObjectType { set; get; } = -1;
        public int UserID { set; get; } = -1;

        public StateBasedModuleExtMethodInput()
        {
        }

        /// <summary>
        /// Arguments come as object, type, state, user, not in property order.
        /// </summary>
        public StateBasedModuleExtMethodInput(int objectID, int objectType, int stateID, int userID)
        {
            StateID = stateID;
            ObjectType = objectType;
            UserID = userID;
            ObjectID = objectID;
        }
    }
}
