/*
 * Holds the conditions read from a change's "condition" JSON and decides whether a value meets all
 * or any of them, as the quantifier says.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.ConfigurationMapper.Exceptions;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingCondition
{
    public class ConditionCollection
    {
        /// <summary>
        /// The quantifier is read from the JSON key "all" and stays All when that key is absent.
        /// </summary>
        [JsonProperty("all")]
        public MappingConditionQuantifier Quantifier { get; set; } = MappingConditionQuantifier.All;

        [JsonProperty("conditions")]
        public List<Condition> Conditions { get; set; } = new List<Condition>();

        public ConditionCollection()
        {
        }

        public ConditionCollection(MappingConditionQuantifier quantifier, List<Condition> conditions)
        {
            Quantifier = quantifier;
            Conditions = conditions;
        }

        /// <summary>
        /// With an empty list, All gives true and Any gives false. A quantifier outside those two
        /// throws.
        /// </summary>
        public bool Satisifes(string currentValue)
        {
            switch (Quantifier)
            {
                case MappingConditionQuantifier.All:
                    return Conditions.TrueForAll(x => x.Satisfies(currentValue));
                case MappingConditionQuantifier.Any:
                    return Conditions.Any(x => x.Satisfies(currentValue));
                default:
                    throw new InvalidOrUnsupportedMappingQuantifierException(Quantifier);
            }
        }
    }
}
