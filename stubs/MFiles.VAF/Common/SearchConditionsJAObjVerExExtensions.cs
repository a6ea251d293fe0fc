// Stand-in for the VAF's SearchConditionsJA.IsMatch(ObjVerEx): whether an object version meets the conditions, checked against the vault.
using MFiles.VAF.Configuration.JsonAdaptor;

namespace MFiles.VAF.Common
{
    public static class SearchConditionsJAObjVerExExtensions
    {
        public static bool IsMatch(this SearchConditionsJA conditions, ObjVerEx obj)
            => obj != null && conditions.IsMatch(obj.Vault, obj.ObjVer);
    }
}
