/*
 * Serializable rule group for Word integration rules; it adds nothing to the generic RuleGroup
 * beyond fixing its rule type.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Config
{
    [DataContract]
    public class WordIntegrationRuleGroup : RuleGroup<WordIntegrationsRule>
    {

    }
}
