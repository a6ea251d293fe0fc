/*
 * Maps a condition type, either the extended enum or the M-Files API enum, to a new Operator
 * instance for that comparison. The dynamic overload checks the runtime type and forwards to the
 * matching typed overload. The typed overloads are extension methods, so callers can also write
 * conditionType.GetOperator(). Both enums map the same ten comparisons. The extended enum adds
 * regex, one-of and containment conditions. Any value without a case raises OperatorException.
 */
using Fenleno.ExtensionKit.Common.Exceptions;

namespace Fenleno.ExtensionKit.Common.Operators
{
    public static class OperatorsFactory
    {
        /// <summary>
        /// Accepts either enum type boxed as dynamic; each call returns a new operator, so callers
        /// never share an instance.
        /// </summary>
        public static Operator GetOperator(dynamic conditionType)
        {
            // The test is an exact type match: a boxed enum reports its own enum type. A null
            // argument fails both checks and reaches the throw, as does a plain integer.
            if (conditionType?.GetType() == typeof(MFConditionTypeExt))
            {
                // The explicit cast binds this call at compile time to the typed overload, not
                // back to this dynamic method.
                return GetOperator((MFConditionTypeExt)conditionType);
            }

            if (conditionType?.GetType() == typeof(MFilesAPI.MFConditionType))
            {
                return GetOperator((MFilesAPI.MFConditionType)conditionType);
            }

            throw new OperatorException("Invalid condition type");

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
                // These five conditions exist only in the extended enum; the API-enum overload
                // below has no cases for them.
                case MFConditionTypeExt.MatchesRegex:
                    return new MatchesRegexOperator();
                case MFConditionTypeExt.OneOf:
                    return new OneOfOperator();
                case MFConditionTypeExt.NotOneOf:
                    return new NotOneOfOperator();
                case MFConditionTypeExt.IsContainedIn:
                    return new IsContainedInOperator();
                case MFConditionTypeExt.IsNotContainedIn:
                    return new IsNotContainedInOperator();
                default:
                    // This also catches numeric values cast to the enum that match no named
                    // member.
                    throw new OperatorException($"Unsupported operator {conditionType}");
            }
        }

        /// <summary>
        /// Covers only the ten API conditions shared with the extended enum; every other API
        /// condition type, such as a null check, throws.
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
                    throw new OperatorException($"Unsupported operator {conditionType}");
            }
        }
      
    }


}
