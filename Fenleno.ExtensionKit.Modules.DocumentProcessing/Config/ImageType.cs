namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    /// <summary>
    /// source of the image to be stamped.
    /// </summary>
    public enum ImageType
    {
        /// <summary>
        /// The image is on local drive.
        /// </summary>
        FromPath = 0,

        /// <summary>
        /// The image is on a specific file on the source object.
        /// </summary>
        FromSourceObject = 1,

        /// <summary>
        /// The image is on a result file of the search.
        /// </summary>
        FromSearch = 2
    }
}
