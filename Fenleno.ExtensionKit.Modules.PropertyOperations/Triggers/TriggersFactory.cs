using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using System;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Triggers
{
	/// <summary>
	/// Factory builder that returns trigger implementations.
	/// Allows to create singleton instances of triggers to function with external asynchronous execution modules.
	/// </summary>
	public static class TriggersFactory
	{
		/// <summary>
		/// Create trigger instance for <see cref="TriggerBasedRule"/>.
		/// </summary>
		/// <param name="rule">Rule with Trigger to match conditions.</param>
		/// <returns>Trigger instance.</returns>
		public static ITrigger CreateTrigger(TriggerBasedRule rule)
		{
			// A null rule yields a null trigger value, which falls to the default branch and
			// throws.
			switch (rule?.Trigger)
			{
				case Common.Config.Common.Trigger.ObjectCreated:
					return new ObjCreatedTrigger();
				case Common.Config.Common.Trigger.ObjectEnteredState:
					return new ObjEnteredStateTrigger();
				case Common.Config.Common.Trigger.ObjectChangedState:
					return new ObjChangedStateTrigger();
				case Common.Config.Common.Trigger.ObjectLeftState:
					return new ObjLeftStateTrigger();
				case Common.Config.Common.Trigger.OnComment:
					return new ObjOnCommentTrigger();
				case Common.Config.Common.Trigger.ObjectChanged:
					return new ObjChangedTrigger();
				case Common.Config.Common.Trigger.ObjectMetadataChanged:
					return new ObjMetadataChangedTrigger();
				// Orchestrated, scheduled and run-once runs share one trigger, which applies only the
				// source and target condition checks.
				case Common.Config.Common.Trigger.Orchestrated:
				case Common.Config.Common.Trigger.Scheduled:
				case Common.Config.Common.Trigger.RunOnce:
					return new OnDemandTrigger();
				default:
					// Any trigger value without a case here, including a new enum member, fails
					// fast instead of silently never matching.
					throw new Exception("Unsupported trigger " + rule?.Trigger);
			}
		}
	}
}
