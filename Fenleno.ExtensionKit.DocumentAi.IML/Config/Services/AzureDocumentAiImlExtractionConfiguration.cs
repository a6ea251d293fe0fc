using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonEditor;

using Fenleno.DocumentAi;
using Fenleno.DocumentAi.Azure;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.DocumentAi.IML.Config;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config.Services
{
	/// <summary>
	/// Only changes how the model is picked: the drop-down is filled from the extraction models of
	/// the named service.
	/// </summary>
	[DataContract]
	public class AzureDocumentAiImlExtractionConfiguration : DocumentAiImlExtractionConfiguration
	{
		/// <summary>
		/// A drop-down UI for selecting extraction model ID.
		/// This property overrides the base property to provide specific populated model IDs for Azure Service.
		/// </summary>
		[DataMember(Order = 10, Name = nameof(ExtractionModel))]
		[JsonConfEditor(
			Label = "Azure Document Intelligence model",
			TypeEditor = "options",
			HelpText = "Select the extraction model to use for this document class."
		)]
		[ValueOptionsAttributeExt(typeof(DocumentAiServiceExtractionModels), "AzureDocumentIntelligenceService")]
		public override string ExtractionModel { get; set; }
	}
}
