// Stand-in for the VAF's object-version form of SearchConditionsJA.IsMatch (MFiles.VAF.Common): whether an
// ObjVerEx meets the conditions, checked by the configuration stand-in's IsMatch(vault, objVer) against the vault.
using MFiles.VAF.Configuration.JsonAdaptor;

namespace MFiles.VAF.Common
{
    public static class SearchConditionsJAObjVerExExtensions
    {
        public static bool IsMatch(this SearchConditionsJA conditions, ObjVerEx obj)
            => obj != null && conditions.IsMatch(obj.Vault, obj.ObjVer);
    }
}
