using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Common.Helpers
{
    /// <summary>
    /// Look-ups in an object's version history, for Fenleno.ExtensionKit.Modules.DocumentProcessing DocumentModifications/Pdf/UndoMergeModification.cs.
    /// </summary>
    public static class VersionHelpers
    {
        /// <summary>
        /// The oldest version of the object for which filter returns true (every version when filter
        /// is null); null when none matches.
        /// </summary>
        public static ObjVerEx GetFirstVersion(this ObjVerEx obj, Func<ObjVerEx, bool> filter = null)
        {
            foreach (var ver in (obj?.History ?? new List<ObjVerEx>()).OrderBy(v => v.ObjVer.Version))
            {
                if (filter == null || filter(ver))
                    return ver;
            }
            return null;
        }
    }
}
