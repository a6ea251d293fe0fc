/*
 * Maps a condition type to a new comparison Operator. The object overload checks the runtime type
 * and sends the call on to one of two extension overloads, one for the extended MFConditionTypeExt
 * enum and one for MFilesAPI.MFConditionType. Each call builds a new operator instance, so callers
 * share no operator state. Both switches cover the same ten comparisons, and only the extended
 * enum also gives a regex operator. Any value that is not mapped throws.
 */
using System;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Helpers;
namespace Fenleno.VAF.Helpers.Operators
{
    public static class OperatorsFactory
    {
        /// <summary>
        /// Accepts a boxed enum so that callers holding either enum type can use one entry point.
        /// </summary>
        public static Operator GetOperator(object conditionType)
        {
            // The is checks match only the exact boxed enum type, so a boxed int with a matching
            // number is not accepted and falls through to the throw.
            if (conditionType is MFConditionTypeExt)
            {
                return GetOperator((MFConditionTypeExt)conditionType);
            }
            else if (conditionType is MFilesAPI.MFConditionType)
            {
                return GetOperator((MFilesAPI.MFConditionType)conditionType);
            }
            else
            {
                // A null argument also ends up here, because is returns false for null.
                throw new Exception("Invalid condition type");
            }
        }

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
                // This case exists only on the extended enum; the MFilesAPI overload has no regex
                // mapping.
                case MFConditionTypeExt.MatchesRegex:
                    return new MatchesRegexOperator();
                default:
                    // Numbers outside the named members land here too, and the message shows the
                    // raw number instead of a name.
                    throw new Exception(string.Format("Unsupported operator {0}", conditionType));
            }
        }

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
                // A regex match cannot be requested through MFilesAPI.MFConditionType; such
                // callers must pass MFConditionTypeExt.
                default:
                    throw new Exception(string.Format("Unsupported operator {0}", conditionType));
            }
        }
    }
}
