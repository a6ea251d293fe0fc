namespace Fenleno.ExtensionKit.Modules.WordWriter.Enums
{
    /// <summary>
    /// Choose whether to replace the header, footer or both
    /// </summary>
    public enum ReplaceHeaderFooterType
    {
        /// <summary>
        /// Replace header from template
        /// </summary>
        Header,

        /// <summary>
        /// Replace footer from template
        /// </summary>
        Footer,

        /// <summary>
        /// Replace both header and footer from template
        /// </summary>
        Both,
    }
}
