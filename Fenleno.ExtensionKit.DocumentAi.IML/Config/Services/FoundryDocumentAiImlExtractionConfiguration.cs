/*
 * Extends the shared extraction configuration with Foundry-specific settings: the deployment to
 * call, the system instructions for the extraction prompt, and the fields the model should return.
 * ExtractionModel overrides the base member so it carries its own stored name and a dropdown
 * filled by FoundryServiceModels. Each entry in Properties describes one field, together with how
 * its value is resolved to an M-Files property.
 */
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config.Services
{
	[DataContract]
	public class FoundryDocumentAiImlExtractionConfiguration : DocumentAiImlExtractionConfiguration
	{
		/// <summary>
		/// Stored as "FoundryExtractionModel", not under the property name, so existing
		/// configurations depend on that string. Being an override, calls through the base type
		/// also reach this property.
		/// </summary>
		[DataMember(Order = 10, Name = "FoundryExtractionModel")]
		[JsonConfEditor(Label = "Model deployment",
			TypeEditor = "options",
			IsRequired = false,
			HelpText = "Select the deployed model to use for extraction.\nModels are populated from your Azure AI Foundry project configured in the Extension Kit license.\nIf the list is empty, verify that the Foundry credentials in the license are valid and restart the M-Files Admin configuration.")]
		[ValueOptionsAttributeExt(typeof(FoundryServiceModels), "MicrosoftFoundryService")]
		public override string ExtractionModel { get; set; }

		/// <summary>
		/// The initializer matches the editor DefaultValue, so both paths start with the same
		/// instructions.
		/// </summary>
		[DataMember(Order = 11, Name = "FoundryExtractionSystemInstructions")]
		[JsonConfEditor(Label = "System instructions",
			IsRequired = false,
			HelpText = "Optional system instructions to guide the model's extraction behavior.\nLeave empty to use the default instructions.",
			DefaultValue = "You are a document data extraction assistant. Extract the requested fields from the document content. Return null or an empty string for fields that cannot be found.")]
		public string SystemInstructions { get; set; } = "You are a document data extraction assistant. Extract the requested fields from the document content. Return null or an empty string for fields that cannot be found.";

		/// <summary>
		/// Starts as an empty list. Each entry's QueryField is the field name the model is asked to
		/// return.
		/// </summary>
		[DataMember(Order = 12, Name = "FoundryExtractionProperties")]
		[JsonConfEditor(Label = "Fields to extract", ChildName = "Field", IsRequired = false, 
			HelpText = "Define which fields to extract from documents of the configured class.\nEach field appears in the IML terminology list — map it to an M-Files property there.\nLookups are supported: the model returns a text value which M-Files resolves to an existing item.")]
		public List<FoundryImlExtractionProperty> Properties { get; set; } = new List<FoundryImlExtractionProperty>();
	}
}
