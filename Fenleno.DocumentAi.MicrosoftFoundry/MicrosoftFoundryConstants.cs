namespace Fenleno.DocumentAi.MicrosoftFoundry
{
    /// <summary>
    /// Constants for Microsoft Foundry implementation
    /// </summary>
    public static class MicrosoftFoundryConstants
    {
        /// <summary>
        /// Service name for Microsoft Foundry
        /// </summary>
        public const string ServiceName = "Microsoft Foundry";

        /// <summary>
        /// Service key for Microsoft Foundry
        /// </summary>
        public const string ServiceKey = "MicrosoftFoundryService";
    }
}
