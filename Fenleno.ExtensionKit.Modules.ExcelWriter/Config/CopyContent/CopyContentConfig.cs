/*
 * Describes one copy of content from a source Excel document to a target Excel document, either by
 * named range or by sheet. The editor hides the range fields unless the action type is Range and
 * shows the sheet fields only for Sheet. The two pairs share serialization orders 2 and 3, so only
 * one pair is visible at a time.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.Config.CopyContent
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class CopyContentConfig
    {
        [DataMember(Order = 0, Name = "Name")]
        [TextEditor(IsRequired = false, HelpText = "Unique copy content configuration name.")]
        public string Name { get; set; }

        /// <summary>
        /// Has no initializer, so a new instance holds Range, the first enum member, which matches
        /// the editor default.
        /// </summary>
        [DataMember(Order = 1, Name = "CopyActionType")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = CopyActionType.Range,
            Label = "Action type",
            HelpText = "Choose type of content copy action that you want to execute from source excel document to target excel document.",
            Hidden = false
        )]
        public CopyActionType CopyActionType { get; set; }

        /// <summary>
        /// Shares Order 2 with SourceSheet; CopyActionType decides which of the two fields is
        /// visible.
        /// </summary>
        [DataMember(Order = 2, Name = "SourceRange")]
        [JsonConfEditor(
            Label = "Range name",
            ClearOnCopy = false,
            IsRequired = false,
            Hidden = false,
            HideWhen = ".parent._children{.key == 'CopyActionType' && .value != 'Range' }",
            HelpText = "Name of the range content will be copied from."
        )]
        public string SourceRange { get; set; }

        /// <summary>
        /// Shares Order 3 with TargetSheet and is hidden whenever the action type is not Range.
        /// </summary>
        [DataMember(Order = 3, Name = "TargetRange")]
        [JsonConfEditor(
            Label = "Target range name",
            ClearOnCopy = false,
            IsRequired = false,
            Hidden = false,
            HideWhen = ".parent._children{.key == 'CopyActionType' && .value != 'Range' }",
            HelpText = "Name of the range content will be copied to. When name of target range is the same as in source document you can leave it empty."
        )]
        public string TargetRange { get; set; }

        /// <summary>
        /// Shown only for Sheet, the reverse of the HideWhen rule on the range fields.
        /// </summary>
        [DataMember(Order = 2, Name = "SourceSheet")]
        [JsonConfEditor(Label = "Sheet", ClearOnCopy = false, IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'CopyActionType' && .value == 'Sheet' }", HelpText = "Name of the sheet content will be copied from.")]
        public string SourceSheet { get; set; }

        /// <summary>
        /// Shares Order 3 with TargetRange and is visible only when the action type is Sheet.
        /// </summary>
        [DataMember(Order = 3, Name = "TargetSheet")]
        [JsonConfEditor(Label = "Target sheet", ClearOnCopy = false, IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'CopyActionType' && .value == 'Sheet' }", HelpText = "Name of the sheet content will be copied to. When name of target sheet is the same as in source document you can leave it empty.")]
        public string TargetSheet { get; set; }
    }
}
