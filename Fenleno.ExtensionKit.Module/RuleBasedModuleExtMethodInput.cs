/*
 * Abstract base for the input handed to a rule-based module extension method: it carries a rule
 * string, trigger and search-result object versions and a user ID, and only derived types can
 * construct it.
 */
#region usings

using MFiles.VAF.Common;
using Newtonsoft.Json;
using Serilog;
using Serilog.Context;
using Fenleno.ExtensionKit.Common.ExtMethods;

#endregion

namespace Fenleno.ExtensionKit.Module
{
    public abstract class RuleBasedModuleExtMethodInput
    {
        public string Rule { get; set; }

        public ObjectVersion TriggerObject { get; set; }

        public ObjectVersion VaultSearchResultObject { get; set; }

        /// <summary>
        /// Stays -1 when the parameterless constructor is used.
        /// </summary>
        public int UserID { get; set; } = -1;

        protected RuleBasedModuleExtMethodInput()
        {
            // do nothing
        }

        protected RuleBasedModuleExtMethodInput(string rule,
            ObjVerEx trigger,
            ObjVerEx searchResult,
            int userID)
        {
            Rule = rule;
            // A null trigger leaves the property null rather than being wrapped; the search result
            // below follows the same rule.
            TriggerObject = trigger != null ? new ObjectVersion(trigger) : null;
            VaultSearchResultObject = searchResult != null ? new ObjectVersion(searchResult) : null;
            UserID = userID;
        }
    }
}
