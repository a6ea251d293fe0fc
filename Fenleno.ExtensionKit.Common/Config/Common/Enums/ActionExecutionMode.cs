using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.Enums
{
    /// <summary>
    /// Chooses multi-version or single-version execution, and both members serialize by name.
    /// </summary>
    public enum ActionExecutionMode
    {
        [EnumMember] MultiVersion,
        [EnumMember] SingleVersion
    }
}
