/*
 * Binds the generic rule group to ArchivingRule, so each group holds archiving rules.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.Archiving.Config
{
    [DataContract]
    public class ArchivingRuleGroup : RuleGroup<ArchivingRule>
    {
    }
}
