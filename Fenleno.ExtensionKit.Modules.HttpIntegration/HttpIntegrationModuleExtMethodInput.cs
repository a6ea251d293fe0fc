using Fenleno.ExtensionKit.Module;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration
{
    /// <summary>
    /// Input for the HTTP integration extension method; adds no members, so all state and
    /// validation come from RuleBasedModuleExtMethodInput.
    /// </summary>
    public class HttpIntegrationModuleExtMethodInput : RuleBasedModuleExtMethodInput
    {
        /// <summary>
        /// Parameterless constructor, needed where the input is created empty and filled in
        /// afterwards.
        /// </summary>
        public HttpIntegrationModuleExtMethodInput() : base()
        {}
        public HttpIntegrationModuleExtMethodInput(
            string rule,
            MFiles.VAF.Common.ObjVerEx trigger,
            MFiles.VAF.Common.ObjVerEx searchResult,
            int userID) : base(rule,trigger,searchResult,userID) { }
    }
}
