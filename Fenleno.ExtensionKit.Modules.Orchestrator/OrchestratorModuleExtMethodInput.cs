/*
 * Gives the orchestrator module its own extension method input type, with constructors that pass
 * everything to the rule-based base.
 */
using Fenleno.ExtensionKit.Module;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Modules.Orchestrator
{
	public class OrchestratorModuleExtMethodInput : RuleBasedModuleExtMethodInput
	{
		public OrchestratorModuleExtMethodInput() : base() { }
		/// <summary>
		/// Passes all four values unchanged to the base constructor.
		/// </summary>
		public OrchestratorModuleExtMethodInput( string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID)
			: base( rule, trigger, searchResult, userID  ) { }
	}
}
