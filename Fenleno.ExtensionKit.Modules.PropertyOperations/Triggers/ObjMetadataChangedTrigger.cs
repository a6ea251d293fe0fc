/*
 * Decides whether a property operations rule fires on a metadata change, passing two gates in
 * turn: some property must have changed, and the change must satisfy the rule's monitored
 * properties, before the shared ObjTrigger check picks Source, Target or None.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Config;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Triggers
{
	/// <summary>
	/// Metadata change trigger.
	/// </summary>
	public class ObjMetadataChangedTrigger : ObjTrigger
	{
		public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx obj)
		{
			if (rule is PropertyOperationsRule)
				return MatchesSource((PropertyOperationsRule)rule, obj) != TriggerMatchType.None;

			return false;
		}

		public override TriggerMatchType MatchesSource(PropertyOperationsRule rule, ObjVerEx obj)
		{
			if (rule == null || !rule.Enabled)
				return TriggerMatchType.None;

			// Checked first, so monitored properties are not consulted when nothing changed.
			if (!HasAnyPropertyChanged(rule, obj))
				return TriggerMatchType.None;

			if (!MatchesMonitoredProperties(rule, obj))
				return TriggerMatchType.None;

			return base.MatchesSource(rule, obj);
		}
	}
}
