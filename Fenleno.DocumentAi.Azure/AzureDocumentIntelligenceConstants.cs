/*
 * Holds shared string constants: a service display name, a service lookup key, and five prebuilt
 * model identifiers.
 */
namespace Fenleno.DocumentAi.Azure
{
	public static class AzureDocumentIntelligenceConstants
	{
		public const string ServiceName = "Azure Document Intelligence";
		public const string ServiceKey = "AzureDocumentIntelligenceService";
		/// <summary>
		/// Each identifier is matched as an exact string, so editing one selects a different model.
		/// </summary>
		public const string PrebuiltInvoiceModelId = "prebuilt-invoice";
		public const string PrebuiltReadModelId = "prebuilt-read";
		public const string PrebuiltContractModelId = "prebuilt-contract";
		public const string PrebuiltLayoutModelId = "prebuilt-layout";
		public const string PrebuiltReceiptModelId = "prebuilt-receipt";
	}
}
