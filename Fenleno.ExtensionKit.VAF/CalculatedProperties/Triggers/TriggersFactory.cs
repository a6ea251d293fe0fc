/*
 * Maps a rule's configured trigger kind to a new ITrigger instance on each call. That instance
 * later decides whether objects match the rule.
 */
using Fenleno.ExtensionKit.VAF.Common.Triggers;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.CalculatedProperties;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using System;

namespace Fenleno.ExtensionKit.VAF.CalculatedProperties.Triggers
{
    using Config = global::Fenleno.ExtensionKit.VAF.Config;

    public static class TriggersFactory
    {
        public static ITrigger CreateTrigger(TriggerBasedRule rule)
        {
            // A null rule makes the switch value null, which falls to the default case and throws.
            switch (rule?.Trigger)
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
                // Scheduled and RunOnce share OnDemandTrigger, which has no event check.
                case Config.Common.Trigger.Scheduled:
                case Config.Common.Trigger.RunOnce:
                    return new OnDemandTrigger();
                default:
                    // Any trigger kind not listed here throws instead of returning null.
                    throw new Exception($"Unsupported trigger {rule?.Trigger}");
            }
        }
    }
}
