/*
 * Holds one condition read from JSON and tests it against a property of a token, delegating the
 * comparison to Condition.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingCondition
{
    public class MultiCondition
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("type")]
        public MappingConditionType ConditionType { get; set; }

        [JsonProperty("value")]
        public string CompareValue { get; set; }

        /// <summary>
        /// Optional in the JSON and left null when absent.
        /// </summary>
        [JsonProperty("defaultValue", Required = Required.Default)]
        public string DefaultValue { get; set; }

        public bool Satisfies(JToken token)
        {
            // read value from current object
            var checkValue = token[Key]?.ToString() ?? string.Empty;

            // A new Condition is built on each call from the type, compare value and default
            // value. A missing property reaches it as an empty string.
            var condition = new Condition(ConditionType, CompareValue, DefaultValue);

            return condition.Satisfies(checkValue);
        }
    }
}
