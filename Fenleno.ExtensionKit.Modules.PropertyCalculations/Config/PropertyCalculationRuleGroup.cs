/*
 * A serializable group of property calculation rules; it only fixes the generic RuleGroup's
 * element type.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Config
{
    [DataContract]
    public class PropertyCalculationRuleGroup : RuleGroup<PropertyCalculationRule>
    {
        public PropertyCalculationRuleGroup()
        {
        }
    }
}
