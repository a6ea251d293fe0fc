/*
 * Decides whether a property operations rule fires on an object change, requiring the object to
 * pass MatchesMonitoredProperties for that rule before the shared ObjTrigger check classifies the
 * match as Source, Target or None.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Config;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Triggers
{
	/// <summary>
	/// Object changed trigger.
	/// </summary>
	public class ObjChangedTrigger : ObjTrigger
	{
		public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
		{
			// Either a Source or a Target match counts as true.
			if (rule is PropertyOperationsRule)
				return MatchesSource((PropertyOperationsRule)rule, source) != TriggerMatchType.None;

			return false;
		}

		public override TriggerMatchType MatchesSource(PropertyOperationsRule rule, ObjVerEx obj)
		{
			if (rule == null || !rule.Enabled)
				return TriggerMatchType.None;

			if (!MatchesMonitoredProperties(rule, obj))
				return TriggerMatchType.None;

			return base.MatchesSource(rule, obj);
		}
	}
}
