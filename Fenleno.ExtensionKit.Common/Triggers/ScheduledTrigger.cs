/*
 * Object trigger that runs the base source match only while the rule's schedule reports it is due.
 */
using System;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger;

namespace Fenleno.ExtensionKit.Common.Triggers
{
	public class ScheduledTrigger : ObjTrigger
	{
		public override bool MatchesSource(TriggerBasedRule rule, MFiles.VAF.Common.ObjVerEx source)
		{
			// A rule with no schedule never matches; a two-minute span is passed to the schedule
			// check, and both of its out values are ignored.
			if (rule?.Schedule != null && ScheduleHelpers.IsScheduledToExecute(rule.Schedule.ToList(), rule.Name, TimeSpan.FromMinutes(2), out _, out _))
			{
				return base.MatchesSource(rule, source);
			}

			return false;
		}
	}
}
