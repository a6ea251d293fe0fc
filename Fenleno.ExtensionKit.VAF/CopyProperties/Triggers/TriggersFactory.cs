/*
 * Builds a new trigger object from the trigger value configured on a rule, returning a fresh
 * instance on each call. Scheduled and RunOnce both map to OnDemandTrigger. A null rule, a rule
 * with no trigger, or a value not listed below ends in an exception rather than a null return.
 */
using System;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.CopyProperties;

namespace Fenleno.ExtensionKit.VAF.CopyProperties.Triggers
{
    public static class TriggersFactory
    {
        public static ITrigger CreateTrigger(Config.Common.Rules.TriggerBasedRule rule)
        {
            Config.Common.Trigger? trigger = rule?.Trigger;
            // A null rule makes the ?. give a null trigger, which skips the switch and reaches the
            // throw.
            if (trigger.HasValue)
            {
                switch (trigger.GetValueOrDefault())
                {
                    case Config.Common.Trigger.ObjectCreated:
                        return new ObjCreatedTrigger();

                    case Config.Common.Trigger.ObjectEnteredState:
                        return new ObjEnteredStateTrigger();

                    case Config.Common.Trigger.ObjectChangedState:
                        return new ObjChangedStateTrigger();

                    case Config.Common.Trigger.OnComment:
                        return new ObjOnCommentTrigger();

                    case Config.Common.Trigger.ObjectChanged:
                        return new ObjChangedTrigger();

                    // Both values fall through to the same case.
                    case Config.Common.Trigger.Scheduled:
                    case Config.Common.Trigger.RunOnce:
                        return new OnDemandTrigger();
                }
            }
            // For a null rule the appended text is empty, so the message is just the prefix.
            throw new Exception("Unsupported trigger " + rule?.Trigger.ToString());
        }
    }
}
