using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.DuplicateDetection
{
    /// <summary>
    /// Determines what to do if object with same name already exists
    /// </summary>
    public enum DuplicateBehavior
    {        
        /// <summary>
        /// The numbers are stored and match the first three values of HttpDuplicateBehavior.
        /// </summary>
        [EnumMember] Skip = 0,
        [EnumMember] Overwrite = 1,
        [EnumMember] CreateNew = 2
    }
}
