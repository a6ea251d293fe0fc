/*
 * Turns condition types into Operator objects through two extension methods, one for the VAF
 * extended condition enum and one for the MFilesAPI enum. Both map the same ten comparisons to the
 * same operator classes, and each call returns a new instance. Only the extended enum also maps a
 * regex match, and any value without a case throws.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Operators;

namespace Fenleno.ExtensionKit.VAF.Common
{
    public static class OperatorsFactory
    {
        /// <summary>
        /// Extension on the VAF extended condition type, so a configured condition can be written
        /// as conditionType.GetOperator().
        /// </summary>
        public static Operator GetOperator(this MFConditionTypeExt conditionType)
        {
            switch (conditionType)
            {
                case MFConditionTypeExt.MFConditionTypeEqual:
                    return new EqualOperator();
                case MFConditionTypeExt.MFConditionTypeNotEqual:
                    return new NotEqualOperator();
                case MFConditionTypeExt.MFConditionTypeGreaterThan:
                    return new GreaterThanOperator();
                case MFConditionTypeExt.MFConditionTypeLessThan:
                    return new LessThanOperator();
                case MFConditionTypeExt.MFConditionTypeGreaterThanOrEqual:
                    return new GreaterThanOrEqualOperator();
                case MFConditionTypeExt.MFConditionTypeLessThanOrEqual:
                    return new LessThanOrEqualOperator();
                case MFConditionTypeExt.MFConditionTypeContains:
                    return new ContainOperator();
                case MFConditionTypeExt.MFConditionTypeDoesNotContain:
                    return new DoesNotContainOperator();
                case MFConditionTypeExt.MFConditionTypeStartsWith:
                    return new StartWithOperator();
                case MFConditionTypeExt.MFConditionTypeDoesNotStartWith:
                    return new DoesNotStartWithOperator();
                // Only this overload maps MatchesRegex; the MFilesAPI overload throws for any
                // value outside its ten cases.
                case MFConditionTypeExt.MatchesRegex:
                    return new MatchesRegexOperator();
                // Any other value, including an undefined cast integer, throws a plain
                // System.Exception whose message is "Unsupported operator" followed by the value.
                default:
                    throw new System.Exception($"Unsupported operator {conditionType}");
            }
        }

        /// <summary>
        /// Same mapping for callers holding the raw MFilesAPI condition type instead of the VAF
        /// extended one.
        /// </summary>
        public static Operator GetOperator(this MFilesAPI.MFConditionType conditionType)
        {
            switch (conditionType)
            {
                case MFilesAPI.MFConditionType.MFConditionTypeEqual:
                    return new EqualOperator();
                case MFilesAPI.MFConditionType.MFConditionTypeNotEqual:
                    return new NotEqualOperator();
                case MFilesAPI.MFConditionType.MFConditionTypeGreaterThan:
                    return new GreaterThanOperator();
                case MFilesAPI.MFConditionType.MFConditionTypeLessThan:
                    return new LessThanOperator();
                case MFilesAPI.MFConditionType.MFConditionTypeGreaterThanOrEqual:
                    return new GreaterThanOrEqualOperator();
                case MFilesAPI.MFConditionType.MFConditionTypeLessThanOrEqual:
                    return new LessThanOrEqualOperator();
                case MFilesAPI.MFConditionType.MFConditionTypeContains:
                    return new ContainOperator();
                case MFilesAPI.MFConditionType.MFConditionTypeDoesNotContain:
                    return new DoesNotContainOperator();
                case MFilesAPI.MFConditionType.MFConditionTypeStartsWith:
                    return new StartWithOperator();
                case MFilesAPI.MFConditionType.MFConditionTypeDoesNotStartWith:
                    return new DoesNotStartWithOperator();
                default:
                    throw new System.Exception($"Unsupported operator {conditionType}");
            }
        }
    }
}
