using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.Target
{   
    /// <summary>
    /// Enum represents how the copy will be performed.
    /// </summary>
    [DataContract]
    public enum CopyDirection
    {
        /// <summary>
        /// Direct copy.
        /// </summary>
        [EnumMember(Value = "Direct")]
        Direct = 0,

        /// <summary>
        /// Indirect copy (use objects in between).
        /// </summary>
        [EnumMember(Value = "Indirect")]
        Indirect = 1
    }
}
