/*
 * Declares an event-handler entry point that takes an object and the rules to apply to it.
 */
using System.Collections.Generic;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules;

namespace Fenleno.ExtensionKit.Modules.AutoStateTransition.Module
{
    public interface IAutoStateTransitionModule
    {
        void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<AutoStateTransitionRule> rules);
    }
}
