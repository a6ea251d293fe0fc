using System;
using Fenleno.ExtensionKit.VAF.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Config.CopyProperties;
using Fenleno.ExtensionKit.VAF.Common.Triggers;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.CopyProperties.Triggers
{
	/// <summary>
	/// Object entered state trigger
	/// </summary>
	public class ObjEnteredStateTrigger : ObjTrigger
	{
		public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
		{
			// The bool overload forwards to the typed overload, so only CopyPropertiesRule
			// instances can match; any other rule type returns false.
			return rule is CopyPropertiesRule f && MatchesSource(f, source) != TriggerMatchType.None;
		}

		/// <summary>
		/// Determines whether the specified rule can execute on the target given object.
		/// </summary>
		public override TriggerMatchType MatchesSource(CopyPropertiesRule rule, ObjVerEx obj)
		{
			if (rule is null || (!rule.Enabled))
			{
				return TriggerMatchType.None;
			}

			// Only entering the configured state qualifies; the base class checks the remaining
			// conditions after that and decides source versus target.
			if (!IsEnteredState(rule, obj))
			{
				return TriggerMatchType.None;
			}

			return base.MatchesSource(rule, obj);
		}
	}
}
