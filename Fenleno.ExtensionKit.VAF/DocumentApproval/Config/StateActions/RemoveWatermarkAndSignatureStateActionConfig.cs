/*
 * State action with no settings beyond the base config. It only declares Transactional execution.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.VAF.Common.Config;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config.StateActions
{
    [DataContract]
    public class RemoveWatermarkAndSignatureStateActionConfig : StateActionConfig
    {
        public override ActionExecutionType ActionExecutionType => ActionExecutionType.Transactional;
    }
}
