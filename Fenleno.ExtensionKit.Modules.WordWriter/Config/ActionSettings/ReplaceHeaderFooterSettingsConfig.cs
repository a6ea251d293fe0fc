/*
 * Holds the configuration for header and footer replacement as a list of
 * ReplaceHeaderFooterActionConfig entries. Each entry names a template and says whether its
 * header, its footer or both are taken, and separate entries may use different templates.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.ReplaceHeaderAndFooter;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Placeholders;
using System.Linq;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Collections;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.ActionSettings
{
    [DataContract]
    public class ReplaceHeaderFooterSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// Starts as an empty list on a newly constructed instance, so enumerating it without
        /// configuration yields nothing. The JSON key is "ReplaceHeaderFooter".
        /// </summary>
        [DataMember(Order = 10, Name = "ReplaceHeaderFooter")]
        [JsonConfEditor(
            Label = "Replace header and footer",
            ChildName = "Replace header and footer",
            HelpText = "This action replaces the header, footer, or both in the target document with those from a specified template file.")]
        public IEnumerable<ReplaceHeaderFooterActionConfig> ReplaceHeaderFooter { get; set; } = new List<ReplaceHeaderFooterActionConfig>();
    }
}
