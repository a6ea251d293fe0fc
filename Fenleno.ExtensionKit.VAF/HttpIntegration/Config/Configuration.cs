/*
 * Defines the serializable settings for the HTTP integration module: a list of rules held by the
 * rule-based base class, and a TargetProperty type describing how an HTTP response is optionally
 * transformed and written into a property. DataMember attributes fix the serialized names and
 * order. JsonConfEditor and the M-Files reference attributes drive the configuration editor, which
 * hides dependent fields until a sibling setting has a matching value.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Integrations.Common.Attributes;
using Fenleno.ExtensionKit.VAF.Integrations.Common.Config;

namespace Fenleno.ExtensionKit.VAF.HttpIntegration.Config
{
    /// <summary>
    /// The editor labels each entry in a list by its Property value.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Property")]
    public class TargetProperty
    {
        /// <summary>
        /// Indicates which transformation will be applied to an HTTP request rsponse.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(ResponseTransformation))]
        [JsonConfEditor(
            Label = "Response transformation",
            DefaultValue = Transformation.None,
            HelpText = "Optional response transformation can be "
                     + "applied to HTTP response in order to extract or modify data "
                     + "that will be set as property value.")]
        public Transformation ResponseTransformation { get; set; }

        /// <summary>
        /// Hidden in the editor unless the sibling ResponseTransformation is set to JsonPath, and
        /// not required, so it may stay null for other transformations.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(JsonPath))]
        [JsonConfEditor(
            Label = "JsonPath expression",
            TypeEditor = "placeholderText",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ResponseTransformation' && .value == 'JsonPath' }")]
        public string JsonPath { get; set; }

        /// <summary>
        /// Counterpart of JsonPath, shown only when ResponseTransformation is XPath and likewise
        /// optional.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(XPath))]
        [JsonConfEditor(
            Label = "XPath expression",
            TypeEditor = "placeholderText",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ResponseTransformation' && .value == 'XPath' }")]
        public string XPath { get; set; }

        [DataMember(Order = 3, Name = nameof(ResultType))]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = ResultType.None,
            Label = "Result type",
            HelpText = "Controls what the result represents: a simple value, "
                     + "object id, object name, value list item id, or its value.")]
        public virtual ResultType ResultType { get; set; }

        /// <summary>
        /// Shown only when ResultType is ObjectName, and not required, so it may be left empty for
        /// other result types.
        /// </summary>
        [DataMember(Order = 4, Name = nameof(ResultObjectType))]
        [MFObjType(Required = false, AllowEmpty = true)]
        [JsonConfEditor(IsRequired = false,
            Label = "Result object type",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ResultType' && .value == 'ObjectName' }",
            HelpText = "Object type of results.")]
        public virtual MFIdentifier ResultObjectType { get; set; }

        /// <summary>
        /// The class choices are filtered by the sibling ResultObjectType, so the object type is
        /// meant to be chosen first; the field shares its visibility condition.
        /// </summary>
        [DataMember(Order = 5, Name = nameof(ResultObjectClass))]
        [MFClass(Required = false, AllowEmpty = true)]
        [MFSubstructureReference(
            Label = "Result object class",
            Hidden = true,
            FilterReferencePath = ".parent._children{.key == 'ResultObjectType' }",
            ShowWhen = ".parent._children{.key == 'ResultType' && .value == 'ObjectName' }",
            HelpText = "Object class of results.")]
        [JsonConfEditor(IsRequired = false)]
        public virtual MFIdentifier ResultObjectClass { get; set; }

        /// <summary>
        /// Initialised so that a newly constructed instance holds an MFIdentifier instead of null.
        /// </summary>
        [DataMember(Order = 6, Name = nameof(Property))]
        [JsonConfEditor(
            Label = "Result property",
            HelpText = "Property to set.")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public MFIdentifier Property { get; set; } = new MFIdentifier();
    }

    [DataContract]
    public class Configuration : RuleBasedModuleConfig<HttpIntegrationPropertyRule>
    {
        /// <summary>
        /// The value is still stored by the base class; this override only adds the serialization
        /// order and editor attributes, and labels each child as an HTTP integration rule.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(Rules))]
        [JsonConfEditor(IsRequired = false, ChildName = "HTTP integration rule")]
        public override IEnumerable<HttpIntegrationPropertyRule> Rules
        {
            get => base.Rules;
            set => base.Rules = value;
        }
    }
}
