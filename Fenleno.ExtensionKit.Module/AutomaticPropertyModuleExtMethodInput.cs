using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.ExtMethods;


namespace Fenleno.ExtensionKit.Module
{
    /// <summary>
    /// Argument for the automatic property module external method execution
    /// </summary>
    public class AutomaticPropertyModuleExtMethodInput
    {
        /// <summary>
        /// List of autoproperties - the <see cref="MFIdentifier.ID"/> should be specified (other param is ignored)
        /// </summary>
        public IEnumerable<int> Properties { get; set; }

        /// <summary>
        /// Object to operate on
        /// </summary>
        public ObjectVersion TriggerObject { get; set; }

        /// <summary>
        /// Console user ID if an operation should be performed in each user's vaults,
        /// or -1 otherwise
        /// </summary>
        public int UserID { get; set; } = -1;

        /// <summary>
        /// Parameterless constructor
        /// needed for XML serialization
        /// </summary>
        public AutomaticPropertyModuleExtMethodInput() { }

        /// <summary>
        /// Constructor initializing all public properties
        /// </summary>
        /// <param name="properties"><inheritdoc cref="Properties" path="//summary"/></param>
        /// <param name="trigger"><inheritdoc cref="TriggerObject" path="//summary"/></param>
        /// <param name="userID"><inheritdoc cref="UserID" path="//summary"/></param>
        public AutomaticPropertyModuleExtMethodInput
            (IEnumerable<MFIdentifier> properties, MFiles.VAF.Common.ObjVerEx trigger, int userID)
        {
            // Identifiers without an available ID are dropped, so the list can be shorter than the
            // input. The query stays deferred and runs against the source collection when
            // enumerated; a null input leaves Properties null.
            Properties = properties?.Where(p => p != null && p.IsIDAvailable).Select(p => p.ID);

            // The trigger is stored as a plain ObjectVersion so the input can be serialized; a
            // null trigger stays null.
            TriggerObject = trigger == null ? null : new ObjectVersion(trigger);

            // Pass -1 when the operation is not meant to run in each user's vaults.
            UserID = userID;

        }
    }
}
