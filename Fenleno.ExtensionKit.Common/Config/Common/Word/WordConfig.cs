using Fenleno.ExtensionKit.Common.Config.Common.Selector;

namespace Fenleno.ExtensionKit.Common.Config.Common.Word
{
    /// <summary>
    /// Represents the possible Word lookup types.
    /// </summary>
    public enum WordLookupType
    {
        /// <summary>
        /// Word table cell.
        /// </summary>
        Cell = 0,

        /// <summary>
        /// Word text box.
        /// </summary>
        Textbox = 1,

        /// <summary>
        /// Word bookmark.
        /// </summary>
        Bookmark = 2
    }

    /// <summary>
    /// Represents the possible Word value types.
    /// </summary>
    public enum WordValueType
    {
        /// <summary>
        /// Simple value.
        /// </summary>
        SimpleValue = 0,

        /// <summary>
        /// Value list item.
        /// </summary>
        ValueListItem = 1,

        /// <summary>
        /// Object.
        /// </summary>
        Object = 2
    }

    /// <summary>
    /// Represents the Word value source.
    /// </summary>
    public enum WordMappingSource
    {
        /// <summary>
        /// From data.
        /// </summary>
        FromData = 0,

        /// <summary>
        /// From header. Depending on the preceding table size.
        /// </summary>
        FromHeader = 1,

        /// <summary>
        /// From source name - takes the filename and uses it as the value.
        /// Sometimes the original filename has information that make sense to store.
        /// </summary>
        FromSourceName = 2
    }
}
