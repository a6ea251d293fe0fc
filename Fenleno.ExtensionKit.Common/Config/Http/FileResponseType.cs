namespace Fenleno.ExtensionKit.Common.Config.Http
{
    /// <summary>Represents the possible file response types to deserialize.</summary>
    public enum FileResponseType
    {
        /// <summary>JSON file responset type.</summary>
        Json = 0,
        /// <summary>XML file response type.</summary>
        Xml = 1,
        /// <summary>Other file response type.</summary>
        Binary = 2,
        /// <summary>Multipart response type.</summary>
        Multipart = 3
    }

    /// <summary>Represents the possible multipart response types.</summary>
    public enum MultipartResponseType
    {
        /// <summary>JSON file type.</summary>
        Json = 0,
        /// <summary>Other (including text) file type.</summary>
        Binary = 2,
        /// <summary>String file type.</summary>
        String = 1
    }
}
