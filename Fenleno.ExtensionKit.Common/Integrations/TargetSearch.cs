// TargetSearch.GetTargets(TargetObject, ObjVerEx, timeout): the objects a target setting points at from a source,
// as Fenleno.ExtensionKit.Modules.Archiving, Fenleno.ExtensionKit.Modules.ExcelWriter, Fenleno.ExtensionKit.Module, Fenleno.ExtensionKit.Common and Fenleno.ExtensionKit.Modules.ExcelIntegration look them up.
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.Integrations
{
    public static partial class TargetSearch
    {
        /// <summary>
        /// Objects the target settings point at from the source: the objects referenced through (Direct) or referring
        /// to the source by (Indirect) the Reference property, filtered by FilterConditions; or the results of the
        /// target searches. Null settings or source give null.
        /// </summary>
        public static IEnumerable<ObjVerEx> GetTargets(TargetObject target, ObjVerEx source, int timeout = 0)
        {
            if (target == null || source == null)
                return null;
            if (target.FindTargets == FindTargetsType.ViaSearch)
                return (target.Search ?? Enumerable.Empty<Config.Common.Search.Search>()).Find(source, timeout, false).ToList();
            List<ObjVerEx> references;
            if (target.Direction == CopyDirection.Indirect)
                source.TryGetIndirectReferences(out references, target.Reference, null, null, timeout > 0 ? timeout : 60);
            else
                source.TryGetDirectReferences(out references, target.Reference, null, null, true);
            return (references ?? new List<ObjVerEx>()).Where(target.MatchesFilterConditions).ToList();
        }

        /// <summary>The same, in the argument order Fenleno.ExtensionKit.Module FileBasedModule, Fenleno.ExtensionKit.Common ToMFilesActionRule and Fenleno.ExtensionKit.Modules.ExcelIntegration use.</summary>
        public static IEnumerable<ObjVerEx> GetTargets(ObjVerEx source, TargetObject target, int timeout = 0) => GetTargets(target, source, timeout);
    }
}
