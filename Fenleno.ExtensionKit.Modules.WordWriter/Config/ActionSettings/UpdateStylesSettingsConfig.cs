/*
 * Holds the configuration for style updates as a list of UpdateStylesActionConfig entries. Each
 * entry names a template and which group of styles is taken from it: paragraphs, tables, headings
 * or all of them.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.UpdateStyles;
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
    public class UpdateStylesSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// A newly constructed instance starts with an empty list rather than null, so enumerating
        /// it in that state needs no null check.
        /// </summary>
        [DataMember(Order = 10, Name = "UpdateStyles")]
        [JsonConfEditor(
            Label = "Update styles",
            ChildName = "Update style",
            HelpText = "This action updates styles in the target document with those from a specified template file.")]
        public IEnumerable<UpdateStylesActionConfig> UpdateStyles { get; set; } = new List<UpdateStylesActionConfig>();
    }
}
