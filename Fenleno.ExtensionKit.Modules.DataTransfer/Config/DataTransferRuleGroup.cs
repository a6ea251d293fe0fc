/*
 * Rule group for data transfer rules, serializable as a data contract, adding no members to
 * RuleGroup.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config
{
    [DataContract]
    public class DataTransferRuleGroup : RuleGroup<DataTransferRule>
    {
        public DataTransferRuleGroup()
        {
        }
    }
}
