/*
 * Holds one comparison rule read from the JSON keys "type", "value" and "default", and tests a
 * string against it. An empty or missing value is first swapped for the default, when one is set,
 * then checked for equality or inequality with the compare value.
 */
using Newtonsoft.Json;
using Fenleno.ExtensionKit.ConfigurationMapper.Exceptions;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingCondition
{
    public class Condition
    {
        [JsonProperty("type")]
        public MappingConditionType ConditionType { get; set; }

        [JsonProperty("value")]
        public string CompareValue { get; set; }

        /// <summary>
        /// Lets JsonConvert create an instance and fill the properties by their JSON names.
        /// </summary>
        public Condition()
        {
        }

        public Condition(MappingConditionType conditionType, string compareValue)
        {
            ConditionType = conditionType;
            CompareValue = compareValue;
        }

        /// <summary>
        /// The value compared when the checked value is empty (key missing).
        /// </summary>
        [JsonProperty("default")]
        public string DefaultValue { get; set; }

        public Condition(MappingConditionType conditionType, string compareValue, string defaultValue)
            : this(conditionType, compareValue)
        {
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// A null currentValue makes both comparisons throw. Comparison is ordinal and case
        /// sensitive.
        /// </summary>
        public bool Satisfies(string currentValue)
        {
            // An empty string is also replaced, so with DefaultValue "x" and CompareValue "x",
            // Satisfies("") returns true.
            if (string.IsNullOrEmpty(currentValue) && DefaultValue != null)
                currentValue = DefaultValue;

            switch (ConditionType)
            {
                case MappingConditionType.Equals:
                    return currentValue.Equals(CompareValue);
                case MappingConditionType.NotEquals:
                    return !currentValue.Equals(CompareValue);
                // Any condition type other than Equals or NotEquals throws instead of returning
                // false.
                default:
                    throw new InvalidOrUnsupportedMappingConditionTypeException(ConditionType);
            }
        }
    }
}
