/*
 * Maps one field returned by the Foundry model to an M-Files property. QueryField names the field
 * and also serves as PropertyName, and the entry counts as an input term only while SetFromModel
 * is on. The query field and description inputs are hidden when SetFromModel is false. Results are
 * parsed with culture en-US, and ResultFormat is not serialized.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Integrations;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.MicrosoftFoundry
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(QueryField))]
    public class MicrosoftFoundrySuggestedPropertyLlm : AiSuggestedPropertyCreate
    {
        /// <summary>
        /// Names both the requested model field and the property key; the help text allows a plain
        /// name, a name ending in [], or dotted paths such as LineItems[].Description.
        /// </summary>
        [DataMember(Order = 2, Name = "QueryField")]
        [TextEditor(IsRequired = false, Label = "Query field", HideWhen = ".parent{._children{.key == 'SetFromModel' && .value == false }}", HelpText = "The term the model should extract from the document. Use a plain name if extracting a single scalar value (e.g. 'InvoiceNumber'). Use a name that ends with [] if extracting a list of values (e.g. 'Tags[]'). Use dot notation to access a nested field inside an array of objects (e.g. 'LineItems[].Description'). Multiple levels of nesting are supported (e.g. 'Order.BillingAddress.City').")]
        public string QueryField { get; set; }

        /// <summary>
        /// Passed along with the query field into each AiInputTerm that InputTerms and
        /// InputTermsCache build; it defaults to empty rather than null.
        /// </summary>
        [DataMember(Order = 3, Name = "QueryFieldAdditionalDescription")]
        [TextEditor(IsRequired = false, Label = "Query field description", DefaultValue = "", HideWhen = ".parent{._children{.key == 'SetFromModel' && .value == false }}", HelpText = "Additional description for the query field to provide more context to the model, like the expected format or unit.")]
        public string? QueryFieldAdditionalDescription { get; set; } = "";
        [IgnoreDataMember]
        public override bool IsInputTerm => SetFromModel;
        [IgnoreDataMember]
        public override string PropertyName => QueryField;
        [IgnoreDataMember]
        public override string? ResultCulture => "en-US";
        /// <summary>
        /// The editor shows this based on SetFromModel and on testing QueryField against '[]' with
        /// its *== operator; Concatenate is both the editor default and the initializer.
        /// </summary>
        [DataMember(Order = 17, Name = nameof(ArrayToTextBehavior))]
        [JsonConfEditor(Label = "Array to text behavior",
            HelpText =
                "Controls how an array result is mapped to a single-value M-Files property. \n'TakeFirst' uses only the first element. \n'Concatenate' joins all elements into one string separated by the configured separator.",
            ShowWhen =
                ".parent{._children{.key == 'SetFromModel' && (.value == true || !.value) } && ._children{.key == 'QueryField' && .value *== '[]'} }",
            DefaultValue = ArrayToTextBehavior.Concatenate, IsRequired = false)]
        public override ArrayToTextBehavior ArrayToTextBehavior { get; set; } = ArrayToTextBehavior.Concatenate;

        /// <summary>
        /// Defaults to true in both the editor and the initializer, and is hidden once SetFromModel
        /// is false.
        /// </summary>
        [DataMember(Order = 29, Name = nameof(OverwriteExistingValue))]
        [JsonConfEditor(Label = "Allow to overwrite existing value",
            HelpText =
                "Defines whether rule is allowed to overwrite an existing property value on the object.\nIf enabled, rule will update the property value even when a value already exists.\nIf disabled, rule will not modify the property when it already contains a value.",
            IsRequired = false, DefaultValue = true, Hidden = false, HideWhen = ".parent._children{ .key == 'SetFromModel' && .value == false }")]
        public override bool OverwriteExistingValue { get; set; } = true;
        /// <summary>
        /// Kept out of the serialized form, so the date-time pattern comes from this initializer
        /// rather than from stored configuration.
        /// </summary>
        [IgnoreDataMember]
        public override string? ResultFormat { get; set; } = "yyyy-MM-ddTHH:mm:ss";
    }
}
