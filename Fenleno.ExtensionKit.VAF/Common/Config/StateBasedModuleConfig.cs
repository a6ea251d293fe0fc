/*
 * Base class for module configs built around workflow-state actions. Subclasses list their
 * actions, either all of them or those for a state ID. The two concrete overloads narrow either
 * list to one ActionExecutionType.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract()]
    public abstract class StateBasedModuleConfig
        : EKModuleConfig
    {
        public abstract IEnumerable<StateActionConfig> GetActions();
        public abstract IEnumerable<StateActionConfig> GetActions(int stateID);

        public IEnumerable<StateActionConfig> GetActions(ActionExecutionType executionType)
        {
            var actions = GetActions();

            // A null list from the subclass passes through as null rather than an empty sequence.
            if (actions == null)
                return null;

            // Filtering is lazy and runs again on each enumeration.
            return actions.Where(b => b.ActionExecutionType == executionType);
        }

        public IEnumerable<StateActionConfig> GetActions(int stateID, ActionExecutionType executionType)
        {
            var actions = GetActions(stateID);

            // Same null pass-through as the unfiltered overload, applied to the list for one state
            // ID.
            if (actions == null)
                return null;

            return actions.Where(b => b.ActionExecutionType == executionType);
        }
    }
}
