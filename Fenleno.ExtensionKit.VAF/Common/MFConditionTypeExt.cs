/*
 * Condition types for comparisons, named as in MFilesAPI's condition types, plus a
 * regular-expression match at 100, set apart from the others.
 */
namespace Fenleno.ExtensionKit.VAF.Common
{
    public enum MFConditionTypeExt
    {
        MFConditionTypeEqual = 1,
        MFConditionTypeNotEqual = 2,
        MFConditionTypeGreaterThan = 3,
        MFConditionTypeLessThan = 4,
        MFConditionTypeGreaterThanOrEqual = 5,
        MFConditionTypeLessThanOrEqual = 6,
        MFConditionTypeContains = 7,
        MFConditionTypeDoesNotContain = 8,
        MFConditionTypeStartsWith = 9,
        MFConditionTypeDoesNotStartWith = 10,
        MFConditionTypeMatchesWildcardPattern = 11,
        MFConditionTypeDoesNotMatchWildcardPattern = 12,
        MFConditionTypeIsMissing = 13,
        MFConditionTypeIsNotMissing = 14,
        MFConditionTypeStartsWithAtWordBoundary = 15,
        MFConditionTypeContainsAnyBitwise = 16,
        MFConditionTypeDoesNotContainAnyBitwise = 17,
        MatchesRegex = 100
    }
}
