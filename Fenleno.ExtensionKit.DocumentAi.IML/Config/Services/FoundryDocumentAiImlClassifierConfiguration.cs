/*
 * Holds the settings for classifying documents with a Foundry model deployment: the deployment to
 * call, the system instructions sent with each request, and the candidate classes, each with a
 * description. The deployment dropdown is filled by FoundryServiceModels, using the service key
 * given in the attribute, so the options depend on that service having loaded its model IDs.
 */
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config.Services
{
	[DataContract]
	public class FoundryDocumentAiImlClassifierConfiguration
	{
		/// <summary>
		/// Holds the raw deployment ID, because FoundryServiceModels uses the ID as both label and
		/// value.
		/// </summary>
		[DataMember(Order = 0, Name = "FoundryClassifierModel")]
		[JsonConfEditor(Label = "Model deployment",
			TypeEditor = "options",
			IsRequired = false,
			HelpText = "Select the deployed model to use for classification.\nModels are populated from your Azure AI Foundry project configured in the Extension Kit license.\nIf the list is empty, verify that the Foundry credentials in the license are valid and restart the M-Files Admin configuration.")]
		[ValueOptionsAttributeExt(typeof(FoundryServiceModels), "MicrosoftFoundryService")]
		public string Model { get; set; }
		/// <summary>
		/// The initializer repeats the editor DefaultValue text. The two must be edited together,
		/// or objects built in code and entries created in the editor start with different
		/// instructions.
		/// </summary>
		[DataMember(Order = 1, Name = "FoundryClassifierSystemInstructions")]
		[JsonConfEditor(Label = "System instructions",
			IsRequired = false,
			HelpText = "Optional system instructions to guide the model's classification behavior.\nLeave empty to use the default instructions.",
			DefaultValue = "You are a document classification assistant. Classify documents using the document content and the provided class descriptions. Always respond with exactly one class label from the list.")]
		public string SystemInstructions { get; set; } = "You are a document classification assistant. Classify documents using the document content and the provided class descriptions. Always respond with exactly one class label from the list.";

		/// <summary>
		/// Starts empty rather than null. The help text's minimum of two classes is not checked in
		/// this class.
		/// </summary>
		[DataMember(Order = 2, Name = "FoundryClasses")]
		[JsonConfEditor(Label = "Classes", ChildName = "Class", IsRequired = false, 
			HelpText = "Define the document classes the model should classify into.\nEach class needs a label and a description (zero-shot), and optionally example documents (few-shot).\nAdd at least two classes.")]
		public List<FoundryImlClassDefinition> Classes { get; set; } = new List<FoundryImlClassDefinition>();
	}
}
