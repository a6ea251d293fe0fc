/*
 * Helpers that return the first configured vault search matching an object and check whether given
 * properties changed after a point in time. The change check walks the object's history in version
 * order and delegates the property comparison to HasAnyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.Config;
using Fenleno.VAF.Helpers;

namespace Fenleno.ExtensionKit.VAF.Common
{
    public static partial class SearchHelpers
    {
        /// <summary>
        /// Searches run in list order and the first match wins; null entries are skipped, and no
        /// match or a null list gives null.
        /// </summary>
        public static ObjVerEx Find(this IEnumerable<VaultSearch> searchconditions, VaultSearchSort sort, ObjVerEx obj)
        {
            if (searchconditions == null) return null;
            using (var enumerator = searchconditions.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var sc = enumerator.Current;
                    if (sc == null) continue;
                    if (sc.IsVaultSearchResultMatched(obj, obj.Vault, sort, out var po))
                    {
                        return po;
                    }
                }
            }
            return null;
        }

        public static bool HasAnyPropChangedAfterDateTime(this ObjVerEx obj, IEnumerable<int> props, DateTime dateTime)
        {
            // A missing or empty property list is treated as changed.
            if(props == null || !props.Any())
                return true;
            IEnumerable<ObjVerEx> historyEvenHaveBackUp = ( from v in obj.History                                         
                                          orderby v.Version ascending
                                          select v);

            ObjVerEx startVersion = null;
            foreach (var v in historyEvenHaveBackUp ?? new ObjVerEx[0])
            {
                // The first version modified at or after dateTime marks the change window, and its
                // previous version is the baseline; if no version qualifies, the baseline stays
                // null.
                if (v.GetProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModified).GetValue<DateTime>() >= dateTime)
                {
                    startVersion = v.PreviousVersion;
                    break;
                }
            }
            // The newest version in history ends the window.
            var endVersion = historyEvenHaveBackUp.LastOrDefault();

            return HasAnyPropertyChanged(startVersion, endVersion, props);
        }
    }
}
