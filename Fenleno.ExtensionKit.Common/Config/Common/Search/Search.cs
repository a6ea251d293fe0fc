using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Config.Common.Search
{
    /// <summary>
    /// A vault search filter (status and property conditions) as the target and integration rules configure it
    /// (Target/TargetObject*.cs, Http/HttpNewObjectRule.cs, Integrations/ToMFilesActionRule.cs, Helpers/SearchHelpers.cs;
    /// the older Fenleno.ExtensionKit.VAF.Common.Config.Search has another API): the conditions and the search are SearchExt's,
    /// with the source object as the only dynamic value source.
    /// </summary>
    [DataContract]
    public class Search : SearchExt
    {
        public virtual IEnumerable<ObjVerEx> Find(ObjVerEx source, VaultSearchSort sort = null, int searchTimeout = 60, bool excludeSource = true)
            => Find(source, null, null, sort, searchTimeout, excludeSource);

        public new virtual IEnumerable<ObjVerEx> Find(Vault vault, VaultSearchSort sort, int searchTimeout)
            => base.Find(vault, sort, searchTimeout);

        /// <summary>The first object the search finds for the source (sorted when a sort is given), or null.</summary>
        public virtual ObjVerEx FindFirst(ObjVerEx source, VaultSearchSort sort = null, int searchTimeout = 60, bool excludeSource = true)
            => System.Linq.Enumerable.FirstOrDefault(Find(source, sort, searchTimeout, excludeSource) ?? new List<ObjVerEx>());
    }
}
