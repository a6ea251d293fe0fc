/*
 * Decides whether a property operations rule fires for an object whose state has changed: a null
 * or disabled rule, or an object failing HasChangedState, yields None, and otherwise the shared
 * ObjTrigger check classifies it as a Source or Target match.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Config;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Triggers
{
	/// <summary>
	/// Object changed state trigger.
	/// </summary>
	public class ObjChangedStateTrigger : ObjTrigger
	{
		public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
		{
			// Other rule types never match here.
			if (rule is PropertyOperationsRule)
				return MatchesSource((PropertyOperationsRule)rule, source) != TriggerMatchType.None;

			return false;
		}

		public override TriggerMatchType MatchesSource(PropertyOperationsRule rule, ObjVerEx obj)
		{
			if (rule == null || !rule.Enabled)
				return TriggerMatchType.None;

			if (!HasChangedState(rule, obj))
				return TriggerMatchType.None;

			return base.MatchesSource(rule, obj);
		}
	}
}
