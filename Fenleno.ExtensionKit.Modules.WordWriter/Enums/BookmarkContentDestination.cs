namespace Fenleno.ExtensionKit.Modules.WordWriter.Enums
{
    /// <summary>
    /// Specifies the destination for copied bookmark content.
    /// </summary>
    public enum BookmarkContentDestination
    {
        /// <summary>
        /// Copies to an existing bookmark with the target name.
        /// </summary>
        ExistingBookmark,
        /// <summary>
        /// Inserts at the beginning of the document with the target name as a bookmark.
        /// </summary>
        DocumentStart,
        /// <summary>
        /// Appends at the end of the document with the target name as a bookmark.
        /// </summary>
        DocumentEnd
    }
}
