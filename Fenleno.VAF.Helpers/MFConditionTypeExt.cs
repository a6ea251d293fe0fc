/*
 * Enumeration of condition operators numbered upward from 1 in declared order, so
 * MFConditionTypeNotEqual is 2 and MFConditionTypeDoesNotContainAnyBitwise is 17.
 */
namespace Fenleno.VAF.Helpers
{
    public enum MFConditionTypeExt
    {
        MFConditionTypeEqual = 1,
        MFConditionTypeNotEqual,
        MFConditionTypeGreaterThan,
        MFConditionTypeLessThan,
        MFConditionTypeGreaterThanOrEqual,
        MFConditionTypeLessThanOrEqual,
        MFConditionTypeContains,
        MFConditionTypeDoesNotContain,
        MFConditionTypeStartsWith,
        MFConditionTypeDoesNotStartWith,
        MFConditionTypeMatchesWildcardPattern,
        MFConditionTypeDoesNotMatchWildcardPattern,
        MFConditionTypeIsMissing,
        MFConditionTypeIsNotMissing,
        MFConditionTypeStartsWithAtWordBoundary,
        MFConditionTypeContainsAnyBitwise,
        MFConditionTypeDoesNotContainAnyBitwise,
        /// <summary>
        /// MatchesRegex is pinned at 100, apart from the consecutive 1 to 17 range, so adding
        /// entries above it does not shift its value.
        /// </summary>
        MatchesRegex = 100
    }
}
