/*
 * Trigger that matches a rule when the source is not null and the base object conditions hold,
 * logging the outcome at trace level.
 */
using MFiles.VAF.Common;
using NLog;
using System;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.Triggers
{
    public class ButtonClickTrigger : ObjTrigger
    {
        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();
        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            var isMatch = source != null && base.MatchesSource(rule, source);

            // Logs both outcomes, naming the object, its version and this trigger type.
            Log.Trace(isMatch
                ? "Object {Obj}, version {ObjVer} matches {TriggerType} source conditions."
                : "Object {Obj}, version {ObjVer} does not match {TriggerType} source conditions.",
                source.TryGetObjIDString(),
                source.TryGetObjVerString(),
                nameof(ButtonClickTrigger));

            return isMatch;
        }
    }
}
