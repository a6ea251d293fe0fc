// Stand-in for the VAF's LookupsExtensionMethods.IsEqual with EqualityCompareOptions (Fenleno.ExtensionKit.Modules.XmlProcessing XmlProcessingModule).
using System;
using System.Linq;
using MFilesAPI;

namespace MFiles.VAF.Common
{
    /// <summary>How two collections are compared (Fenleno.ExtensionKit.Modules.XmlProcessing XmlProcessingModule compares multi-select lookups as sets).</summary>
    [Flags]
    public enum EqualityCompareOptions { None = 0, IgnoreOrdering = 1, IgnoreVersions = 2 }

    public static partial class LookupsExtensionMethods
    {
        /// <summary>Whether the two lookup lists name the same items (and versions, unless IgnoreVersions), in the same
        /// order unless IgnoreOrdering. Two nulls are equal; null and an empty list are equal.</summary>
        public static bool IsEqual(this Lookups lookups, Lookups other, EqualityCompareOptions options = EqualityCompareOptions.None)
        {
            var a = (lookups?.Cast<Lookup>() ?? Enumerable.Empty<Lookup>()).Where(l => l != null)
                .Select(l => (options & EqualityCompareOptions.IgnoreVersions) != 0 ? l.Item + "" : l.Item + "/" + l.Version).ToList();
            var b = (other?.Cast<Lookup>() ?? Enumerable.Empty<Lookup>()).Where(l => l != null)
                .Select(l => (options & EqualityCompareOptions.IgnoreVersions) != 0 ? l.Item + "" : l.Item + "/" + l.Version).ToList();
            if (a.Count != b.Count) return false;
            if ((options & EqualityCompareOptions.IgnoreOrdering) != 0) { a.Sort(StringComparer.Ordinal); b.Sort(StringComparer.Ordinal); }
            return a.SequenceEqual(b);
        }
    }
}
