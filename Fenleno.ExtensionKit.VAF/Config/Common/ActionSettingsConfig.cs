/*
 * Empty data-contract base type shared by the per-action settings classes and returned by
 * StateActionConfig.GetActionSettings.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Common
{
    using System.Runtime.Serialization;

    [DataContract]
    public abstract class ActionSettingsConfig
    {
    }
}
