/*
 * One bookmark mapping: which template bookmark to read, where its content goes in the target,
 * and, for an existing bookmark, which target bookmark receives it.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Modules.WordWriter.Enums;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Placeholders;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using MFiles.VAF.Configuration.JsonAdaptor;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.CopyContentFromBookmarks
{
    [DataContract]
    public class CopyContentFromBookmarkConfig
    {
        /// <summary>
        /// Order 2 puts this after the template bookmark when serialized, even though it is
        /// declared first. There is no initializer, so a fresh instance holds ExistingBookmark, the
        /// enum's first member, which matches the editor default.
        /// </summary>
        [DataMember(Order = 2, Name = "BookmarkContentDestination")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Bookmark content destination",
            DefaultValue = BookmarkContentDestination.ExistingBookmark,
            HelpText = "Select where to insert the copied bookmark content in the target file.")
        ]
        public BookmarkContentDestination BookmarkContentDestination { get; set; }

        /// <summary>
        /// Named WordBookmark in code but stored under the key "TemplateBookmark". It starts as an
        /// empty string rather than null.
        /// </summary>
        [DataMember(Order = 1, Name = "TemplateBookmark")]
        [JsonConfEditor(Label = "Template bookmark", HelpText = "Name of the Word bookmark in the template file whose content will be copied.")]
        public string WordBookmark { get; set; } = "";

        /// <summary>
        /// HideWhen reads the sibling BookmarkContentDestination value and hides this field for
        /// DocumentStart and DocumentEnd, so the field shows only for ExistingBookmark.
        /// </summary>
        [DataMember(Order = 3, Name = "TargetWordBookmark")]
        [JsonConfEditor(
            Label = "Target bookmark",
            HelpText = "Name of the Word bookmark in the target file where the content will be copied.",
            Hidden = false,
            HideWhen = ".parent._children{.key == 'BookmarkContentDestination' && (.value == 'DocumentStart' || .value == 'DocumentEnd') }"
        )]
        public string TargetWordBookmark { get; set; } = "";
    }
}
