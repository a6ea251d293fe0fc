using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Config;
using MFiles.VAF.Common;
using System;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Triggers
{
	/// <summary>
	/// Object-level trigger.
	/// </summary>
	public abstract class ObjTrigger : Common.Triggers.ObjTrigger, ITrigger
	{
		public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx obj)
		{
			if (rule is PropertyOperationsRule)
				return MatchesSource((PropertyOperationsRule)rule, obj) != TriggerMatchType.None;

			return false;
		}

		/// <summary>
		/// Returns how this trigger matches the given rule.
		/// </summary>
		/// <param name="rule">Rule</param>
		/// <param name="obj">Object to be operated on.</param>
		/// <returns></returns>
		public virtual TriggerMatchType MatchesSource(PropertyOperationsRule rule, ObjVerEx obj)
		{
			if (rule == null || !rule.Enabled)
				return TriggerMatchType.None;

			// Source conditions are checked first, so an object satisfying both source and target
			// conditions is reported as Source.
			if (MatchesSourceObjectConditions(rule, obj))
				return TriggerMatchType.Source;

			// Target matching is a fallback and only applies under the default copy mode.
			if (MatchesTargetObjectConditions(rule, obj))
				return TriggerMatchType.Target;

			return TriggerMatchType.None;
		}

		/// <summary>
		/// Returns true if the rule's restriction conditions matches target object, false otherwise.
		/// </summary>
		/// <param name="rule">Rule.</param>
		/// <param name="obj">Object to be operated on.</param>
		/// <returns></returns>
		private bool MatchesTargetObjectConditions(PropertyOperationsRule rule, ObjVerEx obj)
		{
			// Any non-default copy mode disables target matching entirely, so such rules can only
			// match as Source.
			if (rule != null && rule.Mode == default)
			{
				return MatchesTargetObjectFilterConditions(rule.TargetObj, obj);
			}

			return false;
		}


		/// <summary>
		/// Returns true if the rule's target objects matches target object conditions, false otherwise.
		/// </summary>
		/// <param name="conditions">Rule target objects.</param>
		/// <param name="obj">Object to be operated on.</param>
		/// <returns></returns>
		private bool MatchesTargetObjectFilterConditions(TargetObjectWithMappings conditions, ObjVerEx obj)
		{
			if (conditions == null || obj == null)
				return false;

			// Only the default target-finding type is filtered against the object itself; other
			// types never match here.
			return conditions.FindTargets == default && conditions.MatchesFilterConditions(obj);
		}

		public bool MatchesVaultSearch(PropertyOperationsRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult)
		{
			return base.MatchesVaultSearch(rule, source, out vaultSearchResult);
		}

		/// <summary>
		/// This calls the common base check, not this class's overrides, so it does not loop back
		/// into MatchesSource.
		/// </summary>
		private bool MatchesSourceObjectConditions(PropertyOperationsRule rule, ObjVerEx obj) =>
			base.MatchesSource(rule, obj);

	}
}
