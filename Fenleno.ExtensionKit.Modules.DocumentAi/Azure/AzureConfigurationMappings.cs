/*
 * Defines two serializable configuration entries that map a document type label returned by the
 * classifier to an outcome. One entry sets a value list item on a property, and the other assigns
 * an M-Files class. Both take their document type choices from
 * DocumentAiServiceClassifierDocumentTypes, bound to the service key
 * "AzureDocumentIntelligenceService". The dropdown therefore lists the labels of the classify
 * models loaded for that service, and the editor names each entry by its DocumentType.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration.JsonEditor;
using Fenleno.DocumentAi.AzureDocumentIntelligence;
using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(DocumentType))]
    public class DocumentAiClassifyValueListMapping
    {
        [DataMember(Order = 0)]
        [JsonConfEditor(
            Label = "Document type",
            IsRequired = true,
            TypeEditor = JsonEditorTypeEditors.Options,
            HelpText = "Document type label returned by the classifier. Options are populated from your trained classifier models."
        )]
        [ValueOptionsAttributeExt(typeof(DocumentAiServiceClassifierDocumentTypes), "AzureDocumentIntelligenceService")]
        public string DocumentType { get; set; }

        /// <summary>
        /// The reference path climbs three levels to a sibling keyed 'ClassifyTargetProperty'. The
        /// setter is limited to value list items of that property and is shown only when that path
        /// matches.
        /// </summary>
        [DataMember(Order = 1)]
        [ValueSetter(
            Hidden = true,
            IsRequired = true,
            AllowedModes = new[] { TypedValueSettingMode.ValueList },
            PropertyDefReferencePath = ".parent.parent.parent._children{.key == 'ClassifyTargetProperty' }",
            ShowWhen = ".parent.parent.parent._children{.key == 'ClassifyTargetProperty' }",
            HelpText = "Value list item to set when the classifier returns this document type.")]
        public TypedValueSetter Value { get; set; }
    }


    [DataContract]
    [JsonConfEditor(NameMember = nameof(DocumentType))]
    public class DocumentAiClassifyClassMapping
    {
        /// <summary>
        /// The label list and attributes match the value list mapping, so both mapping kinds offer
        /// the same document types.
        /// </summary>
        [DataMember(Order = 0)]
        [JsonConfEditor(
            Label = "Document type",
            IsRequired = true,
            TypeEditor = JsonEditorTypeEditors.Options,
            HelpText = "Document type label returned by the classifier. Options are populated from your trained classifier models."
        )]
        [ValueOptionsAttributeExt(typeof(DocumentAiServiceClassifierDocumentTypes), "AzureDocumentIntelligenceService")]
        public string DocumentType { get; set; }

        /// <summary>
        /// AllowEmpty is false, so a class must be picked before the entry validates.
        /// </summary>
        [DataMember(Order = 1)]
        [MFClass(AllowEmpty = false)]
        [JsonConfEditor(Label = "M-Files class", IsRequired = true, HelpText = "The M-Files class to assign when the classifier returns this document type.")]
        public MFIdentifier Class { get; set; }
    }
}
