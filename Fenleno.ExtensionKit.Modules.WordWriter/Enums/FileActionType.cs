namespace Fenleno.ExtensionKit.Modules.WordWriter.Enums
{
    /// <summary>
    /// Available types for file actions
    /// </summary>
    public enum FileActionType
    {
        /// <summary>
        /// Insert images
        /// </summary>
        InsertImage,

        /// <summary>
        /// Insert excel object
        /// </summary>
        InsertExcelObject,

        /// <summary>
        /// Insert M-Files properties
        /// </summary>
        InsertMFilesValues,

        /// <summary>
        /// Insert table
        /// </summary>
        InsertTable,

        /// <summary>
        /// Replace header or footer with template version.
        /// </summary>
        ReplaceHeaderFooter,

        /// <summary>
        /// Update styles
        /// </summary>
        UpdateStyles,

        /// <summary>
        /// Copy content from template bookmarks into the target document.
        /// </summary>
        CopyContentFromBookmark,

        /// <summary>
        /// Apply full template
        /// </summary>
        ApplyFullTemplate
    }
}
