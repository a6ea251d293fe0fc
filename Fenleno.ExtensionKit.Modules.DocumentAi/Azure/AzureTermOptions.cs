namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure
{
    /// <summary>
    /// Ids of the Azure Document Intelligence prebuilt models that the action settings switch on;
    /// they are the model ids the service lists (Fenleno.DocumentAi.Azure AzurePrebuilt*Model) and the values stored in
    /// the configuration.
    /// </summary>
    public static class AzureTermOptions
    {
        public const string PrebuiltRead = "prebuilt-read";
        public const string PrebuiltLayout = "prebuilt-layout";
        public const string PrebuiltInvoice = "prebuilt-invoice";
        public const string PrebuiltReceipt = "prebuilt-receipt";
        public const string PrebuiltContract = "prebuilt-contract";
    }

    /// <summary>
    /// Stored values of a prebuilt-layout entry's model property source: the names of the
    /// AiModelTermSource members that AzureAiPropertySourceOptions offers.
    /// </summary>
    public static class AzurePropertySource
    {
        public const string FromPrebuiltTerms = nameof(global::Fenleno.DocumentAi.AiModelTermSource.FromPrebuiltTerms);
        public const string FromOutputTerms = nameof(global::Fenleno.DocumentAi.AiModelTermSource.FromOutputTerms);
        public const string FromInputTerms = nameof(global::Fenleno.DocumentAi.AiModelTermSource.FromInputTerms);
    }
}
