/*
 * Base for actions run under a state-based rule on a vault object, returning an ObjVer.
 */
namespace Fenleno.ExtensionKit.Common
{
    public abstract class StateAction<R> where R : Config.Common.Rules.StateBasedRule
    {
        public abstract MFilesAPI.ObjVer ExecuteAction(R rule, MFilesAPI.ObjID objId, MFilesAPI.Vault vault);
    }
}
