using Fenleno.ExtensionKit.Common.Config.Common;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Triggers
{
	/// <summary>
	/// On-demand trigger.
	/// </summary>
	public class OnDemandTrigger : Triggers.ObjTrigger
	{
	}
}
