/*
 * Names four lookup functions, for the added, removed, first and last item, with values 0 to 3.
 */
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    public enum LookupFunctions
    {
        [EnumMember] AddedItem = 0,
        [EnumMember] RemovedItem = 1,
        [EnumMember] FirstItem = 2,
        [EnumMember] LastItem = 3
    }
}
