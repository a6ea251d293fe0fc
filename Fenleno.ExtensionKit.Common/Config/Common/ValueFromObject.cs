// Which object a ValueFrom setting names, for the conditions in Config/Common/Conditions
// (BasicCondition.GetConditionSource, PropertyConditions: `ConditionFor.GetObject(source, vaultSearchResult)`).
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    public static class ValueFromObject
    {
        /// <summary>The vault search result for VaultSearch, otherwise the source object.</summary>
        public static ObjVerEx GetObject(this ValueFrom from, ObjVerEx source, ObjVerEx vaultSearchResult)
            => from == ValueFrom.VaultSearch ? vaultSearchResult : source;
    }
}
