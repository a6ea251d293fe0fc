/*
 * Runs the automatic state transition for one object by handing it to the condition class chosen
 * by the rule's condition type. The constructor passes every argument unchanged to
 * AutoStateBasedModule, so this class only adds the module's identity values and RunAction. Each
 * call builds a new condition object with the module's Config and returns its ExecuteAction
 * result. Condition types without a case, and any exception thrown while running, both give false.
 */
using MFiles.VAF.Configuration;
using System;
using MFiles.VAF.Common;
using NLog;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.AutoStateTransitionConditions;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Module;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Config;
using Fenleno.ExtensionKit.Common.Config.Environments;
using MFiles.VAF;
using Fenleno.ExtensionKit.Common.Config.Common;
using MFilesAPI;
using MFiles.VAF.AppTasks;

namespace Fenleno.ExtensionKit.Modules.AutoStateTransition
{
    public class AutoStateTransitionModule : AutoStateBasedModule<Configuration, AutoStateTransitionRule, AdvancedModuleSettings>
    {
        public override ushort EventId => 8220;
        public override string Key => "AutoStateTransition";
        public override string Name => "Auto State Transition";
        public override string Description => "Define rules for auto state transitions.";

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public AutoStateTransitionModule(IApplicationLicense license, Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName,
            Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        { }

        protected override bool RunAction(AutoStateTransitionRule rule, AutoStateTransitionConditions.AutoStateTransitionConditions conditionType, ObjVerEx objEx, Vault vault,
            MFIdentifier workflow, int currentStateId, int moveToState)
        {
            // Read before the try so the catch block can still log object and version identifiers;
            // the null-conditional makes this null when objEx is null instead of throwing.
            ObjVer objVer = objEx?.ObjVer;

            try
            {

                // Only the two listed condition values are dispatched; any other value leaves the
                // switch and reaches the final return false.
                switch (conditionType)
                {
                    case AutoStateTransitionConditions.AutoStateTransitionConditions.CreatedByAssignedUser:
                        return new CreatedByCondition(this.Config).ExecuteAction(rule, objEx, moveToState);
                    case AutoStateTransitionConditions.AutoStateTransitionConditions.LastStateChangedByAssignedUser:
                        return new LastStateChangedByCondition(this.Config).ExecuteAction(rule, objEx, moveToState);
                }
            }
            catch (Exception e)
            {
                logger.Warn(e, "Error executing auto state transition action {AutoStateTransitionFrom} -> {AutoStateTransitionTo} on object {Obj}, version {ObjVer}.",
                     currentStateId, moveToState, objVer.TryGetObjIDString(), objVer.TryGetObjVerString());

                // The exception is logged as a warning and not rethrown, so a failing condition is
                // reported to the caller as an ordinary false.
                return false;
            }

            return false;
        }
    }
}
