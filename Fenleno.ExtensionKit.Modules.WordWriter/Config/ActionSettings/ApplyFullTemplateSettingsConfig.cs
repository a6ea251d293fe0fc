/*
 * Holds the configuration for the apply-full-template action: a settings object built on the
 * shared action settings base. It carries a list of ApplyFullTemplateActionConfig entries, and
 * each entry names one template to apply in full.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Placeholders;
using System.Linq;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Collections;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.ApplyFullTemplate;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.ActionSettings
{
    [DataContract]
    public class ApplyFullTemplateSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// Serialized under the key "ApplyFullTemplate". A newly constructed instance starts with
        /// an empty list rather than null, so enumerating it before configuration yields no
        /// entries.
        /// </summary>
        [DataMember(Order = 10, Name = "ApplyFullTemplate")]
        [JsonConfEditor(
            Label = "Apply full template",
            ChildName = "Apply full template",
            HelpText = "Applies all template-related actions from the template file to the target file.")]
        public IEnumerable<ApplyFullTemplateActionConfig> ApplyFullTemplate { get; set; } = new List<ApplyFullTemplateActionConfig>();
    }
}
