/*
 * Selects how an XML file name is obtained: by XPath, dynamically or statically.
 */
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Http
{
    public enum XmlFilenameType
    {
        [EnumMember] XPath = 0,
        [EnumMember] Dynamic = 1,
        [EnumMember] Static = 2
    }
}
