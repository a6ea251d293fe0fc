/*
 * Checks whether an object meets every condition in a set. A null or empty set counts as met, null
 * entries are skipped, and otherwise each condition's Matches result must be true.
 */
using MFiles.VAF.Common;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    public static class AdditionalTargetObjectConditions
    {
        public static bool SetConditionsSatisfied(ObjVerEx obj, IEnumerable<PropertyConditionExt> conditions)
        {
            var list = conditions?.ToList();

            if(list is null || !list.Any())
            {
                return true;
            }

            // TrueForAll returns false at the first condition that fails.
            return list.TrueForAll(c => 
                IsSatisfied(c, obj)
            );
        }

        static bool IsSatisfied(this PropertyConditionExt condition, ObjVerEx obj)
        {
            if(condition == null)
            {
                return true;
            }
            return condition.Matches(obj);
        }
    }
}
