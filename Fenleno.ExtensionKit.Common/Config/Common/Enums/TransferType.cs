using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.Enums
{
    /// <summary>
    /// Represents data, which is being transferred
    /// </summary>
    public enum TransferType
    {
        /// <summary>
        /// Metadata of the object as well as it's files
        /// </summary>
        [EnumMember] FilesAndMetadata = 0,

        /// <summary>
        /// Includes only objects files
        /// </summary>
        [EnumMember] Files = 1,

        /// <summary>
        /// Includes metadata of the object
        /// </summary>
        [EnumMember] Metadata = 2
    }
}
