/*
 * Chooses whether a value comes from the source or the target object.
 */
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    public enum ValueFromExt2
    {
        [EnumMember] Source = 0,
        [EnumMember] Target = 1
    }
}
