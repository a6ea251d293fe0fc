/*
 * Adds no members of its own to the rule-based input and only exposes its base constructors.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Module;

namespace Fenleno.ExtensionKit.Modules.ExtensionMethods
{
	public class ExtensionMethodsModuleExtMethodInput : RuleBasedModuleExtMethodInput
	{
		public ExtensionMethodsModuleExtMethodInput () { }
		/// <summary>
		/// Passes the rule, trigger, search result and user ID to the base constructor unchanged.
		/// </summary>
		public ExtensionMethodsModuleExtMethodInput (string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID) : base (rule, trigger, searchResult, userID) { }
	}
}
