using System.Collections.Generic;
using Fenleno.ExtensionKit.ConfigurationMapper.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingCondition
{

    /// <summary>
    /// Groups conditions evaluated against one JSON object and combines their results by the
    /// quantifier.
    /// </summary>
    public class MultiConditionCollection
    {
        [JsonProperty("conditions")]
        public List<MultiCondition> Conditions { get; set; } = new List<MultiCondition>();

        [JsonProperty("all")]
        public MappingConditionQuantifier Quantifier { get; set; }

        /// <summary>
        /// Checks the conditional statements of conditional action object. 
        /// 1. If quantifier is All, it checks all the conditions.
        /// 2. If quantifier is Any, it checks any of the condition satisfies.
        /// </summary>
        /// <exception cref="InvalidOrUnsupportedMappingQuantifierException"></exception>
        public bool Satisfies(JToken token)
        {
            // With no conditions, All yields true and Any yields false, so an empty list picks
            // opposite action branches.
            switch (Quantifier)
            {
                case MappingConditionQuantifier.All:
                    // Evaluation stops at the first failing condition.
                    return Conditions.TrueForAll(mc => mc.Satisfies(token));
                case MappingConditionQuantifier.Any:
                    // Evaluation stops at the first passing condition.
                    return Conditions.Exists(mc => mc.Satisfies(token));
                default:
                    // Only All and Any are handled; any other quantifier value throws instead of
                    // choosing a branch.
                    throw new InvalidOrUnsupportedMappingQuantifierException(Quantifier);
            }
        }
    }
}
