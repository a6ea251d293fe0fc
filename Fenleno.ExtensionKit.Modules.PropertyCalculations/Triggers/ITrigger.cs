using MFiles.VAF.Common;

using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Config;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Triggers
{
    /// <summary>
    /// Interface for a rule trigger.
    /// </summary>
    public interface ITrigger
    {
        /// <summary>
        /// Checks if the source object matches the rule.
        /// </summary>
        /// <param name="rule">The rule to match.</param>
        /// <param name="source">The source object to check.</param>
        /// <returns>True if the source object matches the rule, otherwise false.</returns>
        TriggerMatchType MatchesSource(PropertyCalculationRule rule, ObjVerEx source);

        /// <summary>
        /// Checks if the object matches the rule and searches for the target object if specified.
        /// </summary>
        /// <param name="rule">The rule to match.</param>
        /// <param name="source">The object to match against the rule.</param>
        /// <param name="vaultSearchResult">The result of the vault search (if any).</param>
        /// <returns>True if the object matches the rule, False otherwise.</returns>
        bool MatchesVaultSearch(PropertyCalculationRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult);
    }
}
