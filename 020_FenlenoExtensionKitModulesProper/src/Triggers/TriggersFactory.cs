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
				case Common.Config.Common.Trigger.Create:
					return new ObjCreatedTrigger();
				case Common.Config.Common.Trigger.EnterState:
					return new ObjEnteredStateTrigger();
				case Common.Config.Common.Trigger.ChangeState:
					return new ObjChangedStateTrigger();
				case Common.Config.Common.Trigger.LeaveState:
					return new ObjLeftStateTrigger();
				case Common.Config.Common.Trigger.OnComment:
					return new ObjOnCommentTrigger();
				case Common.Config.Common.Trigger.Edit:
					return new ObjChangedTrigger();
				case Common.Config.Common.Trigger.EditMetadata:
					return new ObjMetadataChangedTrigger();
				// Selection, schedule and button runs share one trigger, which applies only the
				// source and target condition checks.
				case Common.Config.Common.Trigger.OnSelection:
				case Common.Config.Common.Trigger.Schedule:
				case Common.Config.Common.Trigger.Button:
					return new OnDemandTrigger();
				default:
					// Any trigger value without a case here, including a new enum member, fails
					// fast instead of silently never matching.
					throw new Exception("Unsupported trigger " + rule?.Trigger);
			}
		}
	}
}
