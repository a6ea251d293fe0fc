/*
 * Contract for a condition action: given a rule, an object and a target state id, ExecuteAction
 * returns true or false.
 */
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.AutoStateTransition.Module
{
    public abstract class AutoStateTransitionAction<R> where R : AutoStateTransitionRule
    {
        public abstract bool ExecuteAction(AutoStateTransitionRule rule, MFiles.VAF.Common.ObjVerEx objEx, int moveToState);
    }
}
