/*
 * Binds the generic rule group to Excel integration rules so that groups hold that rule type.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config
{
    [DataContract]
    public class ExcelIntegrationRuleGroup : RuleGroup<ExcelIntegrationRule>
    {
    }
}
