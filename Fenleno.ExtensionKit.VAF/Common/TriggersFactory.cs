/*
 * Chooses the trigger class for a rule from its Trigger value and returns a new instance on each
 * call, so no trigger object is shared between rules.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using Fenleno.ExtensionKit.VAF.Common.Triggers;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Common
{
    public static class TriggersFactory
    {
        public static  ITrigger CreateTrigger(TriggerBasedRule rule)
        {
            // A null rule or a null Trigger falls to the default branch and throws.
            switch (rule?.Trigger)
            {
                case Config.Common.Trigger.ObjectCreated:
                    return new ObjCreatedTrigger();
                case Config.Common.Trigger.ObjectEnteredState:
                    return new ObjEnteredStateTrigger();
                // ObjChangedStateTrigger accepts any state entry, and only the rule's object
                // conditions narrow which state counts.
                case Config.Common.Trigger.ObjectChangedState:
                    return new ObjChangedStateTrigger();
                case Config.Common.Trigger.OnComment:
                    return new ObjOnCommentTrigger();
                // ObjChangedTrigger limits matching to changes in the rule's monitored properties
                // when any are listed.
                case Config.Common.Trigger.ObjectChanged:
                    return new ObjChangedTrigger();
                // Scheduled and RunOnce share OnDemandTrigger, so both match on the base checks
                // alone.
                case Config.Common.Trigger.Scheduled:
                case Config.Common.Trigger.RunOnce:
                    return new OnDemandTrigger();
                // An enum value with no case here throws, so a new trigger kind needs its own
                // branch in this switch.
                default:
                    throw new System.Exception("Unsupported trigger " + rule?.Trigger);
            }
        }
    }
}
