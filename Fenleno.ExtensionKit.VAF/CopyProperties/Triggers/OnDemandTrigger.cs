using Fenleno.ExtensionKit.VAF.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Config.CopyProperties;
using Fenleno.ExtensionKit.VAF.Common.Triggers;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.CopyProperties.Triggers
{
	/// <summary>
	/// On demand trigger.
	/// </summary>
	public class OnDemandTrigger : ObjTrigger
	{		
	}
}
