/*
 * Closes the generic rule group over CreateObjectRule, so groups in this module hold only
 * object-creation rules.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Config
{
    [DataContract]
    public class CreateObjectRuleGroup : RuleGroup<CreateObjectRule>
    {
    }
}
