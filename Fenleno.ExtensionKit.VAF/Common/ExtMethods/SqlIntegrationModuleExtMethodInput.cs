/*
 * Concrete rule-based input for SQL integration extension methods; it adds no members, and its
 * constructors only forward to the base class.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.ConfigurationMapper.Config;

namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
    public class SqlIntegrationModuleExtMethodInput : RuleBasedModuleModuleExtMethodInput
    {
        public SqlIntegrationModuleExtMethodInput()
        {
        }

        public SqlIntegrationModuleExtMethodInput(string rule, ObjVerEx trigger, ObjVerEx searchResult, int userID) : base(rule, trigger, searchResult, userID)
        {
        }
    }
}
