using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Http.Enums
{
    /// <summary>
    /// Determines what to do if object with same name already exists
    /// </summary>
    public enum HttpDuplicateBehavior
    {
        /// <summary>
        /// The numbers are stored; Upsert has no counterpart in DuplicateBehavior.
        /// </summary>
        [EnumMember] Skip = 0,
        [EnumMember] Overwrite = 1,
        [EnumMember] CreateNew = 2,
        [EnumMember] Upsert = 3
    }
}
