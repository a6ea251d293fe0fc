/*
 * Describes one Excel sheet to place at a Word bookmark, and how to insert it. The editor shows
 * the size limits only next to the SheetPicture insertion mode. The sheet is placed as a picture,
 * which is the only mode defined.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertExcelObject
{
    [DataContract]
    public class InsertExcelSheetConfig
    {
        /// <summary>
        /// Names the bookmark in the Word file where the sheet goes. The default is an empty
        /// string.
        /// </summary>
        [DataMember(Order = 0, Name = "WordBookmark")]
        [JsonConfEditor(
            Label = "Word bookmark",
            HelpText = "Word bookmark name representation")]
        public string WordBookmark { get; set; } = "";

        /// <summary>
        /// Both the editor default and the initializer are SheetPicture, so new and deserialized
        /// entries agree.
        /// </summary>
        [DataMember(Order = 1, Name = "InsertAs")]
        [JsonConfEditor(
            Label = "Insert as",
            DefaultValue = InsertExcelSheetBehaviour.SheetPicture)]
        public InsertExcelSheetBehaviour InsertAs { get; set; } = InsertExcelSheetBehaviour.SheetPicture;

        /// <summary>
        /// Has no initializer, so it stays null until the configuration supplies a sheet.
        /// </summary>
        [DataMember(Order = 2, Name = "ExcelSheet")]
        [JsonConfEditor(
            Label = "Excel sheet")]
        public InsertExcelSheet ExcelSheet { get; set; }

        /// <summary>
        /// Null is both the default and the editor default. When a value is set, the editor rejects
        /// anything below 1. It is hidden whenever the InsertAs sibling holds a value other than
        /// SheetPicture.
        /// </summary>
        [DataMember(Order = 3, Name = "MaxWidth", IsRequired = false)]
        [JsonConfIntegerEditor(
            Label = "Max width (in pixels)",
            Min = 1,
            HideWhen = ".parent._children{.key == 'InsertAs' && .value != 'SheetPicture' }",
            HelpText = "Resize image so that its width is not greater than selected width, expressed in pixels. Image will keep its original proportions when resized.",
            DefaultValue = null,
            ClearOnCopy = false)]
        public int? MaxWidth { get; set; } = null;

        /// <summary>
        /// Follows the same rules as MaxWidth: nullable, minimum 1 in the editor, and hidden unless
        /// InsertAs is SheetPicture.
        /// </summary>
        [DataMember(Order = 4, Name = "MaxHeight", IsRequired = false)]
        [JsonConfIntegerEditor(
            Label = "Max height (in pixels)",
            Min = 1,
            HideWhen = ".parent._children{.key == 'InsertAs' && .value != 'SheetPicture' }",
            HelpText = "Resize image so that its height is not greater than selected width, expressed in pixels. Image will keep its original proportions when resized.",
            DefaultValue = null,
            ClearOnCopy = false)]
        public int? MaxHeight { get; set; } = null;

    }

    /// <summary>
    /// Its single member is the value that the MaxWidth and MaxHeight HideWhen rules compare
    /// against by name.
    /// </summary>
    public enum InsertExcelSheetBehaviour
    {
        SheetPicture
    }
}
