/*
 * Groups orchestrator rules into a serializable rule group, with OR fixing the orchestrated rule
 * type.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.Orchestrator.Config
{
    [DataContract]
    public class OrchestratorRuleGroup<OR> : RuleGroup<OrchestratorRule<OR>> where OR : OrchestratedRuleBase
    {
    }
}
