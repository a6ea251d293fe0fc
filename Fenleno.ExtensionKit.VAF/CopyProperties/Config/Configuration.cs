using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Config;

namespace Fenleno.ExtensionKit.VAF.CopyProperties.Config
{
    /// <summary>
    /// Describes configuration for <see cref="CopyPropertiesModule">CopyPropertiesModule</see>.
    /// </summary>

    [DataContract]
    public class Configuration : RuleBasedModuleConfig<CopyPropertiesRule>
    {
        /// <summary>
        /// Rules to run.
        /// </summary>
        [DataMember(Order = 2, Name = "Rules")]
        [JsonConfEditor(IsRequired = false, ChildName = "Property operations rule")]
        public override IEnumerable<CopyPropertiesRule> Rules { get => base.Rules; set => base.Rules = value; }
    }
}
