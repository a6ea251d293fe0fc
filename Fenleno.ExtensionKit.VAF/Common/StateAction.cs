/*
 * Base for actions a state-based rule runs on an object, returning the resulting object version.
 */
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Common
{
    public abstract class StateAction<R> where R: StateBasedRule
    {
        public abstract ObjVer ExecuteAction(R rule, ObjID objID, Vault vault);
    }
}
