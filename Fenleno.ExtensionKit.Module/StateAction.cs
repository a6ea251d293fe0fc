/*
 * Abstract base for an action run for a state-based rule: ExecuteAction receives the rule, the
 * target object's ID and the vault, and returns an ObjVer.
 */
#region usings

using MFilesAPI;
using Serilog;
using Serilog.Context;
using SerilogTimings;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

#endregion

namespace Fenleno.ExtensionKit.Module
{
            public abstract class StateAction<R> where R : StateBasedRule
            {
                public abstract ObjVer ExecuteAction(R rule, ObjID objId, Vault vault);

                protected StateAction()
                {
                }
            }
}
