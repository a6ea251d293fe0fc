/*
 * Carries a state, object, object type and user ID as one input; every ID is -1 until set through
 * the properties or the four-argument constructor.
 */
namespace Fenleno.ExtensionKit.VAF.Common
{
    public class StateBasedModuleExtMethodInput
    {
        int stateID = -1;
        public int StateID { get => stateID; set => stateID = value; }
        int objectID = -1;
        public int ObjectID { get => objectID; set => objectID = value; }
        int objectType = -1;
        public int ObjectType { get => objectType; set => objectType = value; }
        int userID = -1;
        public int UserID { get => userID; set => userID = value; }
        /// <summary>
        /// Leaves all four IDs at -1.
        /// </summary>
        public StateBasedModuleExtMethodInput()
        {

        }

        /// <summary>
        /// Arguments come in object, type, state, user order, which differs from the property
        /// order.
        /// </summary>
        public StateBasedModuleExtMethodInput(int objectID, int objectType, int stateID, int userID)
        {
            this.StateID = stateID;
            this.ObjectType = objectType;
            this.UserID = userID;
            this.ObjectID = objectID;
        }
    }
}
