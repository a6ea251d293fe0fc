/*
 * Describes one search condition that narrows object lookup candidates. It holds a property, an
 * operator stored as a string, and a filter value taken either from a named AI response field or
 * from placeholder text. IsFromResponse decides whether the editor shows ResponseFieldName and
 * QueryFieldDescription or Value instead. Subclasses override the two virtual fields to change
 * their editor attributes or drop them from serialization.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using MFilesAPI;
using System;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(PropertyDef))]
    public class SmartLookupFilterCondition
    {
        /// <summary>
        /// Starts as an empty identifier when constructed; AllowEmpty lets the condition be saved
        /// without a property.
        /// </summary>
        [DataMember(Order = 0)]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        [JsonConfEditor(Label = "Property", IsRequired = false)]
        public MFIdentifier PropertyDef { get; set; } = new MFIdentifier();

        /// <summary>
        /// Stores the enum member name as text; the Operator property below turns it into
        /// MFConditionType.
        /// </summary>
        [DataMember(Order = 1)]
        [JsonConfEditor(Label = "Operator",
            TypeEditor = "options",
            Options = "{selectOptions:[{label:\"=\", value:\"MFConditionTypeEqual\"},{label:\"Contains\", value:\"MFConditionTypeContains\"},{label:\"Starts with\", value:\"MFConditionTypeStartsWith\"}]}",
            DefaultValue = "MFConditionTypeEqual",
            IsRequired = false)]
        public string OperatorDropdown { get; set; } = "MFConditionTypeEqual";

        /// <summary>
        /// This value is derived and not serialized; only OperatorDropdown is persisted.
        /// </summary>
        [IgnoreDataMember]
        public MFConditionType Operator
        {
            get
            {
                // Empty or unrecognised text falls back to Equal instead of throwing. For example,
                // "MFConditionTypeContains" gives Contains, while "" gives Equal.
                if (!Enum.TryParse(this.OperatorDropdown, out MFConditionType result))
                    return MFConditionType.MFConditionTypeEqual;
                return result;
            }
        }

        /// <summary>
        /// Defaults to false, so a new condition shows the Value field.
        /// </summary>
        [DataMember(Order = 2)]
        [JsonConfEditor(Label = "Value from AI response",
            HelpText = "If enabled, the filter value is taken from another field extracted in the AI response. If disabled, use a placeholder expression (static text or dynamic via %PLACEHOLDER%).",
            DefaultValue = false,
            IsRequired = false)]
        public bool IsFromResponse { get; set; } = false;

        [DataMember(Order = 3)]
        [TextEditor(
            Label = "Response field name",
            HelpText = "Name of the extracted AI response field whose value will be used as the filter value.",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'IsFromResponse' && .value == true }"
        )]
        public virtual string ResponseFieldName { get; set; }

        /// <summary>
        /// This field is shown under the same condition as ResponseFieldName.
        /// </summary>
        [DataMember(Order = 4)]
        [TextEditor(
            Label = "Query field description",
            HelpText = "Additional description for the extraction prompt. Provides context to the AI model about what this field contains or its expected format. Applies to Foundry extraction only.",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'IsFromResponse' && .value == true }"
        )]
        public virtual string QueryFieldDescription { get; set; }

        /// <summary>
        /// The condition also matches when the flag is unset, so Value stays visible unless
        /// IsFromResponse is explicitly true.
        /// </summary>
        [DataMember(Order = 5)]
        [JsonConfEditor(
            Label = "Value",
            HelpText = "Filter value. Enter a static text value or use EK placeholder expressions (e.g. %PROPERTY.123%) for dynamic values from the source object.",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'IsFromResponse' && (.value == false || !.value) }"
        )]
        public EkPlaceholderText Value { get; set; }
    }
}
