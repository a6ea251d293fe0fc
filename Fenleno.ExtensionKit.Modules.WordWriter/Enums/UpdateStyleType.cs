namespace Fenleno.ExtensionKit.Modules.WordWriter.Enums
{
    /// <summary>
    /// Choose styles for update
    /// </summary>
    public enum UpdateStyleType
    {
        /// <summary>
        /// Paragraph styles
        /// </summary>
        Paragraphs,

        /// <summary>
        /// Table styles
        /// </summary>
        Tables,

        /// <summary>
        /// Heading styles
        /// </summary>
        Headings,

        /// <summary>
        /// Every type of styles included on this list
        /// </summary>
        All
    }
}
