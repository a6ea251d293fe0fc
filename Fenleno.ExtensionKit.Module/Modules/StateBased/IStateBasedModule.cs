/*
 * Declares a one-method contract that runs state-based rules in the background for one object,
 * given its vault and current state ID.
 */
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.TriggerBased;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Module.Modules.StateBased
{
    /// <summary>
    /// Unlike the property- and trigger-based contracts, this one does not extend IEKModule.
    /// </summary>
    public interface IStateBasedModule
    {
        void ExecuteInBackground(ObjID objID, Vault vault, IEnumerable<StateBasedRule> rules, int currentStateID);
    }
}
