// The GetObjects overloads that also take a setter's multi-level references (and a
// search timeout), called by Fenleno.ExtensionKit.Modules.DocumentAi (AiSuggestedProperties) and Fenleno.ExtensionKit.Modules.XmlProcessing (XMLProperties).
using System.Collections.Generic;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.Target;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    public static class ValueFromExtMultiLevelObjects
    {
        /// <summary>
        /// The objects the setting names. The multi-level references apply to a 'Reference' choice only, which this
        /// ValueFromExt does not offer (Source, VaultSearch, Specify), so they are passed by and never followed.
        /// </summary>
        public static IEnumerable<ObjVerEx> GetObjects(this ValueFromExt from, ObjVerEx triggerSource, ObjVerEx vaultSearchResult, bool excludeSourceFromVaultSearchResults,
            IEnumerable<Filter> staticVaultSearchFilters, IEnumerable<DynamicSearchConditions> dynamicSearchFilters, VaultSearchSort specifySearchSort,
            IEnumerable<TargetObjectMultiLevelExt> multiLevelReferences, int searchTimeout = 60)
            => from.GetObjects(triggerSource, vaultSearchResult, excludeSourceFromVaultSearchResults, staticVaultSearchFilters, dynamicSearchFilters, specifySearchSort);
    }
}
