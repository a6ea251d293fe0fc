/*
 * Maps a layout-model value to a property. The value comes either from a query field sent to the
 * model or from a key-value pair the model returns, and ModelPropertySource picks which. The
 * editor shows only the matching text box. PropertyName and IsInputTerm are derived from the same
 * choice, so the action can collect query fields as input terms.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltInvoice;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltLayout
{
    [DataContract]
    [JsonConfEditor(
        NameMember = nameof(PropertyName)
    )]
    public class AzureAiSuggestedPropertyPrebuiltLayout
        : AzureAiSuggestedProperty
    {
        /// <summary>
        /// Choices come from AzureAiPropertySourceOptions for the layout model, which lists that
        /// model's supported property sources. The default is FromInputTerms.
        /// </summary>
        [DataMember(Name = "ModelPropertySource", Order = 1), TextEditor(
            IsRequired = false,
            Label = "Model property source",
            HelpText = "Unique prebuilt property name.",
            TypeEditor = "options",
            DefaultValue = AzurePropertySource.FromInputTerms,
            Hidden = false,
            HideWhen = ".parent{._children{.key == 'SetFromModel' && .value == false }}"
            ),
            ValueOptionsAttributesExt(typeof(AzureAiPropertySourceOptions), "AzureDocumentIntelligenceService", AzureTermOptions.PrebuiltLayout)]
        public string ModelPropertySource { get; set; } = AzurePropertySource.FromInputTerms;

        /// <summary>
        /// KeyValuePair and QueryField share order 2 and are both kept in storage, but only the one
        /// selected by ModelPropertySource is read.
        /// </summary>
        [DataMember(Name = "KeyValuePair", Order = 2)]
        [TextEditor(
            IsRequired = false,
            Label = "Key value pair",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'SetFromModel' && (.value == true || !.value) } && ._children{.key == 'ModelPropertySource' && .value != 'FromInputTerms' }}",
            HelpText = "Key value pair(s) are terms that are automatically searched from documents in Azure Document Intelligence. These are models' additional output terms."
        )]
        public string KeyValuePair { get; set; }

        [DataMember(Name = "QueryField", Order = 2)]
        [TextEditor(
            IsRequired = false,
            Label = "Query field",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'SetFromModel' && (.value == true || !.value) } && ._children{.key == 'ModelPropertySource' && (.value == 'FromInputTerms' || !.value ) }}",
            HelpText = "Query field(s) are terms we want to search for in documents for Azure Document Intelligence. These are models' input terms."
        )]
        public string QueryField { get; set; }

        /// <summary>
        /// When true, AzureDocumentAiAction.InputTerms turns this mapping's QueryField into an
        /// AiInputTerm.
        /// </summary>
        [IgnoreDataMember]
        public override bool IsInputTerm => SetFromModel && ModelPropertySource == AzurePropertySource.FromInputTerms;

        [IgnoreDataMember]
        public override string PropertyName
        {
            get
            {
                // For example, the source FromOutputTerms returns KeyValuePair. An empty or
                // unknown source returns null.
                switch (ModelPropertySource)
                {
                    case AzurePropertySource.FromInputTerms:
                        return QueryField;
                    case AzurePropertySource.FromOutputTerms:
                        return KeyValuePair;
                    default:
                        return null;
                }
            }
        }
    }
}
