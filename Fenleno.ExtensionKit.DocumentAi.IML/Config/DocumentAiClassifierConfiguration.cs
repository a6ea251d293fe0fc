/*
 * Holds the classification settings shown in the admin configuration editor: the Document AI
 * service, the classifier model, how detected document types map to M-Files classes, which pages
 * to send and the minimum confidence. The editor attributes build the form, and option lists are
 * filled by provider classes from the configured services. The DataMember orders fix the
 * serialized layout. The Model and mapping fields are shown only once Service is set to the Azure
 * Document Intelligence key.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonEditor;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.DocumentAi;
using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config
{
    /// <summary>
    /// Serialized as a data contract, so only members marked DataMember are stored.
    /// </summary>
    [DataContract]
	public class DocumentAiClassifierConfiguration
    {
        /// <summary>
        /// Stores the ServiceKey of one configured service, while the options list shows its
        /// ServiceName as the label.
        /// </summary>
        [DataMember(Order = 0)]
        [JsonConfEditor(Label = "Document AI service", TypeEditor = "options", HelpText = "Document AI service to use for classification. \nAvailable services are populated from the configured Document AI connections.")]
        [ValueOptions(typeof(DocumentAiServices))]
        public string? Service { get; set; }

        /// <summary>
        /// Options come from DocumentAiServiceClassifiers for the Azure Document Intelligence key.
        /// ShowWhen hides the field unless the sibling Service value equals that key.
        /// </summary>
        [DataMember(Order = 1)]
        [JsonConfEditor(Label = "Classifier model", Hidden = true, ShowWhen = ".parent._children{ .key == 'Service' && .value == 'AzureDocumentIntelligenceService' }", TypeEditor = "options", HelpText = "Custom classifier to use for document classification. \nModels are populated from custom classifiers trained and deployed in your Azure Document Intelligence resource. \nIf the list is empty: \n- verify that custom classifiers exist in your Azure Document Intelligence resource" +
            "- confirm that your Extension Kit license is valid" +
            "- try restarting the M-Files Admin configuration")]
        [ValueOptionsAttributeExt(typeof(DocumentAiServiceClassifiers), "AzureDocumentIntelligenceService")]
        public string? Model { get; set; } = null;

        [DataMember(Order = 2)]
		[JsonConfEditor(Label = "Document type mappings", Hidden = true, ShowWhen = ".parent._children{ .key == 'Service' && .value == 'AzureDocumentIntelligenceService' }",
		HelpText = "Map each classifier Document Type to an M-Files class. " +
		    "\nThe available Document Types are based on the selected classifier model. " +
		    "\nFor each detected type (e.g. invoice, contract), choose the corresponding M-Files class that should be assigned. " +
		    "\nIf no mapping is defined, the system will attempt to match the detected type to an existing M-Files class by name (case-insensitive).")]
        public List<DocumentTypeMapping> DocumentTypeMappings { get; set; } = new();

        /// <summary>
        /// The mask accepts an empty string or comma-separated page numbers and ranges with no
        /// spaces, so "1,3-5,7" passes while "1, 3" and "3-" are rejected.
        /// </summary>
        [DataMember(Order = 3)]
        [JsonConfEditor(Label = "Pages to process", HelpText =
            "Tells the Classification model which pages of the document to process. " +
            "\nInstead of sending the entire document to the Classification model, you can limit processing to specific pages or ranges. " +
            "\nUse a comma-separated list of page numbers and/or page ranges (e.g., '1,3-5,7'). Leave empty to process all pages.",
            RegExMask = @"^$|^(\d+(-\d+)?)(,(\d+(-\d+)?))*$", DefaultValue = "")]
		public string Pages { get; set; } = "";

        /// <summary>
        /// The editor limits input to 0 through 1, and the property default of 0.8 matches the
        /// editor default, so a new object and a new form agree.
        /// </summary>
        [DataMember(Order = 4)]
        [JsonConfFloatEditor(Label = "Confidence threshold",
		    HelpText = "Threshold for setting class. If the confidence of the classification is below this value" +
		               "the classification will not be applied.",
		    Min = 0.0d, Max = 1.0d, DefaultValue = 0.8d)]
		public double ClassifierConfidenceThreshold { get; set; } = 0.8d;

    }
}
