using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.Target
{
    /// <summary>
    /// A data-contract enum that chooses a single or a multiple reference level.
    /// </summary>
    [DataContract]
    public enum ReferenceLevel
    {
        [EnumMember] Single = 0,
        [EnumMember] Multiple = 1
    }
}
