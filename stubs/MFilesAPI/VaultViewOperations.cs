// Stand-in for MFilesAPI.VaultViewOperations (continued): GetViews(category, recursive, parent) (Fenleno.ExtensionKit.Common VaultViewsProvider).
using System.Linq;

namespace MFilesAPI
{
    public partial class VaultViewOperations
    {
        /// <summary>The views under <paramref name="parentView"/> (-1: the top level), all levels below when
        /// <paramref name="recursive"/>; the in-memory vault has one view category, so every category gives the same views
        /// (Fenleno.ExtensionKit.Common VaultViewsProvider).</summary>
        public Views GetViews(MFViewCategory category, bool recursive, int parentView)
        {
            var all = GetViews().Cast<View>().ToList();
            var result = new Views();
            var level = all.Where(v => parentView < 0 ? v.Parent <= 0 : v.Parent == parentView).ToList();
            var seen = new System.Collections.Generic.HashSet<int>();
            while (level.Count > 0)
            {
                foreach (var v in level) if (seen.Add(v.ID)) result.Add(-1, v);
                if (!recursive) break;
                var ids = level.Select(v => v.ID).ToList();
                level = all.Where(v => ids.Contains(v.Parent) && !seen.Contains(v.ID)).ToList();
            }
            return result;
        }
    }
}
