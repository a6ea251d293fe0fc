// Stand-in for the VAF's SearchConditionsJA.IsMatch(obj, returnIfNoConditions[, timeout]) (Fenleno.ExtensionKit.Common): whether an object meets a configured condition list.
using MFiles.VAF.Configuration.JsonAdaptor;

namespace MFiles.VAF.Common
{
    public static class SearchConditionsJAExtensions
    {
        /// <summary>
        /// True when the object (this version) meets every condition; an empty condition list gives returnIfNoConditions.
        /// searchTimeoutInSeconds is accepted for the callers' sake (the in-memory search does not time out).
        /// </summary>
        public static bool IsMatch(this SearchConditionsJA conditions, ObjVerEx obj, bool returnIfNoConditions, int searchTimeoutInSeconds = 0)
        {
            if (conditions == null || obj?.Vault == null || obj.ObjVer == null)
                return false;
            if (conditions.Count == 0)
                return returnIfNoConditions;
            return conditions.IsMatch(obj.Vault, obj.ObjVer);
        }
    }
}
