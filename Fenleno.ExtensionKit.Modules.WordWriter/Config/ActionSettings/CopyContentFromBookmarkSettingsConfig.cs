/*
 * Holds the configuration for copying bookmark content as a list of
 * CopyContentFromBookmarkActionConfig entries. Each entry points at one template and carries its
 * own list of bookmark-to-destination mappings, so one settings object can cover several templates
 * with several bookmarks each.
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
using System.Collections;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.ActionSettings
{
    [DataContract]
    public class CopyContentFromBookmarkSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// Each list item appears in the editor under the child label below. A newly constructed
        /// instance holds an empty list, never null, until entries are added.
        /// </summary>
        [DataMember(Order = 10, Name = "CopyContentFromBookmarks")]
        [JsonConfEditor(
            Label = "Copy content from bookmarks",
            ChildName = "Copy content from bookmark",
            HelpText = "Copies content from bookmarks in the template file to the selected destination in the target file.")]
        public IEnumerable<CopyContentFromBookmarkActionConfig> CopyContentFromBookmarks { get; set; } = new List<CopyContentFromBookmarkActionConfig>();
    }
}
