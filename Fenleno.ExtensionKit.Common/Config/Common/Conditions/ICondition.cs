using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    /// <summary>
    /// A condition evaluated against either the trigger object or a vault search result.
    /// </summary>
    public interface ICondition
    {
        /// <summary>
        /// Condition for value.
        /// </summary>
        ValueFrom ConditionFor { get; set; }

        /// <summary>
        /// Used to check the configuration before the condition is evaluated.
        /// </summary>
        bool IsValid();

        /// <summary>
        /// Gets the condition source.
        /// </summary>
        /// <param name="source">Source object.</param>
        /// <param name="vaultSearchResult">Vault search result.</param>
        /// <returns>Source object based on configuration.</returns>
        ObjVerEx GetConditionSource(ObjVerEx source, ObjVerEx vaultSearchResult);
    }
}
