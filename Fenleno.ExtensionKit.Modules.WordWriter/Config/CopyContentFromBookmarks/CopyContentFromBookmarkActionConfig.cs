/*
 * One copy-from-bookmarks entry: the inherited template settings, an optional display name, and a
 * list of bookmark mappings that all read from that same template.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.CopyContentFromBookmarks;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Placeholders;
using System.Linq;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using MFiles.VAF.Configuration.JsonAdaptor;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.CopyContentFromBookmarks
{
    /// <summary>
    /// NameMember makes the configuration editor label each entry with its Name value.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class CopyContentFromBookmarkActionConfig : BaseTemplateActionSettings
    {
        [DataMember(Order = 0, Name = "Name")]
        [TextEditor(IsRequired = false, HelpText = "Custom action name")]
        public string Name { get; set; }

        /// <summary>
        /// Each element pairs one template bookmark with one destination. A newly constructed
        /// instance starts with an empty list, so the list is not null on a fresh object.
        /// </summary>
        [DataMember(Order = 2, Name = "CopyContentsFromBookmarkConfig")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Copy content from bookmark",
            HelpText = "Select where to insert the copied bookmark content in the target file."
        )]
        public List<CopyContentFromBookmarkConfig> CopyContentFromBookmarkConfig { get; set; } = new List<CopyContentFromBookmarkConfig>();
    }
}
