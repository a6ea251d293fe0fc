/*
 * Filters M-Files object versions against configured property conditions, and sorts conditions
 * into simple and advanced groups by their operator. Both filtering overloads return the input
 * unchanged when there are no conditions, and otherwise build a new list of the objects that pass.
 * The ExtendedPropertyCondition overload passes each object to ObjMatchesPropertyConditions, which
 * chooses the comparison object (source, vault search or parent) from each condition's
 * DynamicValuesFrom. Both SeparatePropertyConditions overloads use IsModifiedOperatorType to
 * decide the split.
 */
using MFiles.VAF.Common;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;

namespace Fenleno.ExtensionKit.Common.Helpers
{
    public static class DynamicSearchHelpers
    {
        /// <summary>
        /// A result is kept when none of the non-null conditions returns false, and null entries in
        /// propConditions are ignored. When source is given, every condition compares the result
        /// against it; otherwise each condition checks the result alone. Example: with conditions
        /// [A, null, B], a result that matches A and B is kept, and one that fails B is dropped.
        /// </summary>
        public static IEnumerable<ObjVerEx> MatchesPropertyConditions(IEnumerable<ObjVerEx> results, IEnumerable<PropertyConditionExt> propConditions, ObjVerEx source = null)
        {
            // Null or empty conditions return the same results sequence rather than a filtered
            // copy.
            if (propConditions == null || !propConditions.Any())
            {
                return results;
            }
            List<ObjVerEx> filteredResults = new List<ObjVerEx>();

            foreach (ObjVerEx result in results)
            {
                if (source == null
                    ? !propConditions.Any(c => c == null ? false : c.Matches(result) == false)
                    : !propConditions.Any(c => c == null ? false : c.Matches(result, source) == false))
                {
                    filteredResults.Add(result);
                }
            }

            return filteredResults;
        }

        /// <summary>
        /// Unlike the overload above, the comparison object depends on each condition's
        /// DynamicValuesFrom. The returned list keeps the input order.
        /// </summary>
        public static IEnumerable<ObjVerEx> MatchesPropertyConditions(IEnumerable<ObjVerEx> results, IEnumerable<ExtendedPropertyCondition> propConditions, ObjVerEx source = null, ObjVerEx vaultSearch = null, ObjVerEx parent = null)
        {
            if(propConditions == null || !propConditions.Any())
            {
                return results;
            }

            List<ObjVerEx> filteredResults = new List<ObjVerEx>();
            bool matchesConditions = false;

            foreach (ObjVerEx obj in results)
            {
                // Each object starts as matching, and any failing condition rejects it.
                matchesConditions = ObjMatchesPropertyConditions(propConditions, source, vaultSearch, parent, true, obj);
                if (matchesConditions)
                {
                    filteredResults.Add(obj);
                }
            }
            return filteredResults;
        }

        /// <summary>
        /// The value returned is false as soon as a condition whose DynamicValuesFrom is Source,
        /// VaultSearch or ParagraphObject fails. Conditions with any other value leave it as it was.
        /// </summary>
        private static bool ObjMatchesPropertyConditions(IEnumerable<ExtendedPropertyCondition> propConditions, ObjVerEx source, ObjVerEx vaultSearch, ObjVerEx parent, bool matchesConditions, ObjVerEx obj)
        {
            // Use the dynamic values for matching if the condition is set to do so
            foreach (ExtendedPropertyCondition cond in propConditions)
            {
                // For each of the three handled values, a missing comparison object falls back to
                // the single-argument Matches, so the condition is still checked on obj alone
                // rather than skipped.
                switch (cond.DynamicValuesFrom)
                {
                    case ValueFromExtended.Source:
                        if (source != null)
                        {
                            matchesConditions = cond.Matches(obj, source);
                        }
                        else
                        {
                            matchesConditions = cond.Matches(obj);
                        }
                        break;
                    case ValueFromExtended.VaultSearch:
                        if (vaultSearch != null)
                        {
                            matchesConditions = cond.Matches(obj, vaultSearch);
                        }
                        else
                        {
                            matchesConditions = cond.Matches(obj);
                        }
                        break;
                    case ValueFromExtended.ParagraphObject:
                        if (parent != null)
                        {
                            matchesConditions = cond.Matches(obj, parent);
                        }
                        else
                        {
                            matchesConditions = cond.Matches(obj);
                        }
                        break;
                }
                // Stops at the first failure, so the remaining conditions are not evaluated for
                // this object.
                if (!matchesConditions)
                {
                    return false;
                }
            }
            // Reaching here means no evaluated condition failed, so with the caller's initial true
            // the result is true, even when no condition had a handled DynamicValuesFrom.
            return matchesConditions;
        }

        /// <summary>
        /// Each condition goes into exactly one of the two new lists, in its original order.
        /// propertyConditions and its entries must be non-null because the operator is read from
        /// each one.
        /// </summary>
        public static void SeparatePropertyConditions(
            IEnumerable<PropertyConditionExt> propertyConditions,
            out List<PropertyConditionExt> simpleConditions,
            out List<PropertyConditionExt> advancedConditions
            )
        {
            simpleConditions = new List<PropertyConditionExt>();
            advancedConditions = new List<PropertyConditionExt>();
            foreach (var condition in propertyConditions)
            {
                bool conditionIsAdvanced = IsModifiedOperatorType(condition.Operator);
                if (conditionIsAdvanced)
                {
                    advancedConditions.Add(condition);
                    continue;
                }
                simpleConditions.Add(condition);
            }
        }

        /// <summary>
        /// Same split as the overload above, for ExtendedPropertyCondition lists.
        /// </summary>
        public static void SeparatePropertyConditions(
            IEnumerable<ExtendedPropertyCondition> propertyConditions,
            out List<ExtendedPropertyCondition> simpleConditions,
            out List<ExtendedPropertyCondition> advancedConditions
            )
        {
            simpleConditions = new List<ExtendedPropertyCondition>();
            advancedConditions = new List<ExtendedPropertyCondition>();
            foreach (var condition in propertyConditions)
            {
                bool conditionIsAdvanced = IsModifiedOperatorType(condition.Operator);
                if (conditionIsAdvanced)
                {
                    advancedConditions.Add(condition);
                    continue;
                }
                simpleConditions.Add(condition);
            }
        }

        /// <summary>
        /// Seven operators count as advanced: contains, does not contain, one of, not one of, is
        /// contained in, is not contained in and regex match. Every other operator is simple.
        /// </summary>
        private static bool IsModifiedOperatorType(MFConditionTypeExt conditionType)
        {
            switch (conditionType)
            {
                case MFConditionTypeExt.MFConditionTypeContains:
                case MFConditionTypeExt.MFConditionTypeDoesNotContain:
                case MFConditionTypeExt.OneOf:
                case MFConditionTypeExt.IsNotContainedIn:
                case MFConditionTypeExt.NotOneOf:
                case MFConditionTypeExt.MatchesRegex:
                case MFConditionTypeExt.IsContainedIn:
                    return true;
                default:
                    return false;
            }
        }
    }
}
