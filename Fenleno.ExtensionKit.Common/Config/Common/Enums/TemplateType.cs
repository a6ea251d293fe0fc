using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.Enums
{
    /// <summary>
    /// Lists four template kinds with fixed values 0 to 3, serialized by member name.
    /// </summary>
    public enum TemplateType
    {
        [EnumMember] Source = 0,
        [EnumMember] ReferenceOnSource = 1,
        [EnumMember] StaticObject = 2,
        [EnumMember] SearchResult = 3
    }
}
