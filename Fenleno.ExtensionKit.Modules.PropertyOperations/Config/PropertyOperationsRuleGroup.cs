/*
 * Declares the serializable group type that holds PropertyOperationsRule items, with all grouping
 * behaviour inherited from the generic RuleGroup.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Config
{
    [DataContract]
    public class PropertyOperationsRuleGroup : RuleGroup<PropertyOperationsRule>
    {
    }
}
