/*
 * Turns a rule's configured Trigger value into a new trigger object, which then decides whether
 * the rule matches an event's source object. Each supported value maps to one trigger class, and
 * any other value throws.
 */
using System;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Actions;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Triggers
{
    public static class TriggersFactory
    {
        /// <summary>
        /// Every call builds a fresh instance, so no trigger object is shared between rules.
        /// </summary>
        public static ITrigger CreateTrigger(TriggerBasedRule rule)
        {
            var trigger = rule?.Trigger;
            // The switch is on a nullable value, so a null rule gives a null trigger and falls to
            // the default case.
            switch (trigger)
            {
                case Trigger.ObjectCreated:
                    return new ObjCreatedTrigger();
                case Trigger.ObjectEnteredState:
                    return new ObjEnteredStateTrigger();
                case Trigger.ObjectChangedState:
                    return new ObjChangedStateTrigger();
                case Trigger.ObjectLeftState:
                    return new ObjLeftStateTrigger();
                // Orchestrated, scheduled and run-once rules share OnDemandTrigger, which matches
                // on object conditions alone.
                case Trigger.Orchestrated: case Trigger.Scheduled: case Trigger.RunOnce:
                    return new OnDemandTrigger();
                case Trigger.OnComment:
                    return new ObjOnCommentTrigger();
                case Trigger.ObjectChanged:
                    return new ObjChangedTrigger();
                case Trigger.ObjectMetadataChanged:
                    return new ObjMetadataChangedTrigger();
                // For a null rule the message ends right after "Unsupported trigger", because the
                // concatenated null adds no text.
                default:
                    throw new Exception("Unsupported trigger " + rule?.Trigger);
            }
        }
    }
}
