/*
 * Input type for SQL integration module extension methods; it adds no members and hands all
 * construction to the rule-based base input.
 */
using System.Data.Common;
using MFiles.VAF.Common;
using Newtonsoft.Json;

using Fenleno.ExtensionKit.Common.Sql;
using Fenleno.ExtensionKit.Module;

namespace Fenleno.ExtensionKit.Modules.SqlIntegration
{
	/// <summary>
	/// Input for sql integration module extension methods
	/// </summary>
	public class SqlIntegrationModuleExtMethodInput : RuleBasedModuleExtMethodInput
	{
		public SqlIntegrationModuleExtMethodInput() : base()
		{
		}

		/// <summary>
		/// Forwards the rule, trigger, search result and user ID unchanged to the base constructor.
		/// </summary>
		public SqlIntegrationModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID) : base(rule, trigger, searchResult, userID)
		{
		}
	}
}
