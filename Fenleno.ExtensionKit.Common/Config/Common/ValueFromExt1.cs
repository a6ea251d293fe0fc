using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    /// <summary>
    /// Chooses where a value is read from; the numbers are stored in configuration.
    /// </summary>
    public enum ValueFromExt1
    {
        [EnumMember] Source = 0,
        [EnumMember] VaultSearch = 1,

        /// <summary>
        /// Applicable when the source object is a part of exactly one compound object.
        /// </summary>
        [EnumMember] ParagraphObject = 2
    }
}
