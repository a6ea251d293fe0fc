/*
 * Holds constant select-option lists for configuration editors, each pairing a displayed operator
 * label with a condition type name as its value.
 */
namespace Fenleno.ExtensionKit.Common.Config.Common
{
    public static class Options
    {
        /// <summary>
        /// The full list for text comparisons, including the contains and starts-with variants.
        /// </summary>
        public const string Operators = "{selectOptions:[{label:\"=\", value:\"MFConditionTypeEqual\"}," +
                "{label:\"!=\", value:\"MFConditionTypeNotEqual\"},{label:\">\", value:\"MFConditionTypeGreaterThan\"}," +
                "{label:\"<\", value:\"MFConditionTypeLessThan\"},{label:\">=\", value:\"MFConditionTypeGreaterThanOrEqual\"}," +
                "{label:\"<=\", value:\"MFConditionTypeLessThanOrEqual\"},{label:\"Contains\", value:\"MFConditionTypeContains\"}," +
                "{label:\"Does not contain\", value:\"MFConditionTypeDoesNotContain\"},{label:\"Starts with\", value:\"MFConditionTypeStartsWith\"}," +
                "{label:\"Does not start with\", value:\"MFConditionTypeDoesNotStartWith\"}]}";

        /// <summary>
        /// Only the six equality and ordering operators, for numeric values.
        /// </summary>
        public const string NumericOperators = "{selectOptions:[{label:\"=\", value:\"MFConditionTypeEqual\"}," +
                "{label:\"!=\", value:\"MFConditionTypeNotEqual\"},{label:\">\", value:\"MFConditionTypeGreaterThan\"}," +
                "{label:\"<\", value:\"MFConditionTypeLessThan\"},{label:\">=\", value:\"MFConditionTypeGreaterThanOrEqual\"}," +
                "{label:\"<=\", value:\"MFConditionTypeLessThanOrEqual\"},]}";
        /// <summary>
        /// Only equal and not equal, for values with two states.
        /// </summary>
        public const string BinaryOperators = "{selectOptions:[{label:\"=\", value:\"MFConditionTypeEqual\"}," +
                "{label:\"!=\", value:\"MFConditionTypeNotEqual\"},]}";
    }
}
