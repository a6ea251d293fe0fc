/*
 * Holds what a rule-based module passes to an extension method: the rule, the triggering object, a
 * vault search result object and the acting user. The constructor wraps each ObjVerEx in a new
 * ObjectVersion and keeps null as null.
 */
using MFiles.VAF.Common;
using MFilesAPI.Extensions;
using Fenleno.ExtensionKit.ConfigurationMapper.Config;

namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
    public abstract class RuleBasedModuleModuleExtMethodInput
    {
        public string Rule { set; get; }

        public ObjectVersion TriggerObject { set; get; }

        public ObjectVersion VaultSearchResultObject { set; get; }

        /// <summary>
        /// Stays -1 when the parameterless constructor is used.
        /// </summary>
        public int UserID { set; get; } = -1;

        protected RuleBasedModuleModuleExtMethodInput()
        {
        }

        protected RuleBasedModuleModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID)
        {
            Rule = rule;
            TriggerObject = trigger == null ? null : new ObjectVersion(trigger);
            VaultSearchResultObject = searchResult == null ? null : new ObjectVersion(searchResult);
            UserID = userID;
        }
    }
}
