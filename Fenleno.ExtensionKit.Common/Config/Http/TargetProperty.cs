/*
 * Configuration model, serialized as a data contract and edited in the M-Files VAF configuration
 * editor, that describes one property to set after an HTTP call. SetFromResponse splits it into
 * two modes. When it is false, the editor shows StaticProperty. Otherwise it shows the response
 * members, and their ShowWhen and HideWhen expressions narrow them further by
 * ResponseTransformation, ResultKind, ResultCardinality, ResultType and the lookup mapping.
 * Wherever a DefaultValue is declared, the property initializer repeats it, so an instance built
 * in code starts with the same values the editor proposes.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using MFiles.VAF.Configuration;

using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Array;
namespace Fenleno.ExtensionKit.Common.Config.Http
{
    /// <summary>
    /// NameMember = "Property" makes the editor title each entry in a list of targets by its
    /// Property member.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Property")]
    public class TargetProperty : Integrations.LookupResultTypeBase
    {
        /// <summary>
        /// The initializer repeats the editor default Always, so an instance built in code has no
        /// status condition until one is configured.
        /// </summary>
        [DataMember(Order = 0)]
        [JsonConfEditor(
            Label = "Set property based on response", 
            DefaultValue = HttpResponseHandling.Always, 
            HelpText = "Optional response handling. - When set to Always it will try to set property no matter what the response is." +
                       "- When set to OnSuccess it will set property only when response status is successful." +
                       "- When set to OnError it will set property only when response status is not successful."
        )]
        public HttpResponseHandling HttpResponseHandling { get; set; } = HttpResponseHandling.Always;
        
        /// <summary>
        /// Acts as the master switch. Nearly every later member's ShowWhen requires .value != false
        /// rather than == true, so those members stay visible while the value is still unset, in
        /// line with the default of true.
        /// </summary>
        [DataMember(Order = 1)]
        [JsonConfEditor(
            Label = "Set property from response",
            HelpText = "Choose whether to set the property from the HTTP response or as a static property from existing objects in the vault.",
            IsRequired = false,
            DefaultValue = true
        )]
        public bool SetFromResponse { get; set; } = true;

        /// <summary>
        /// Starts as a new instance so it is never null on a fresh object, even while it is hidden
        /// in response mode.
        /// </summary>
        [DataMember(Order = 2)]
        [JsonConfEditor(
            Label = "Static property",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'SetFromResponse' && .value == false }",
            HelpText = "Properties that are not extracted from a HTTP response. " +
                       "\nProperties will be set on source or vault search - based on a 'Set properties on' configuration. " +
                       "\nCan be either static or dynamic, referencing properties from source."
        )]
        public PropertySetterWithUpdateBehavior StaticProperty { get; set; } = new PropertySetterWithUpdateBehavior();

        /// <summary>
        /// Only marks the response as multipart; which part is read is chosen by Part, which stays
        /// hidden until this is true.
        /// </summary>
        [DataMember(Order = 3)]
        [JsonConfEditor(
            Label = "Multipart response type",
            DefaultValue = false,
            HelpText = "Set to true when extracting data from multipart response type.",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'SetFromResponse' && .value == false }"
        )]
        public bool MultiPart { get; set; } = false;

        /// <summary>
        /// A zero-based index, so Part = 0 means the first part and Part = 2 the third. Both
        /// MultiPart must be true and SetFromResponse must not be false for the editor to show it.
        /// </summary>
        [DataMember(Order = 4)]
        [JsonConfEditor(Label = "Part",
           DefaultValue = 0,
           Hidden = true,
           ShowWhen = ".parent{._children{.key == 'MultiPart' && .value == true } && ._children{.key == 'SetFromResponse' && .value != false } }",
           HelpText = "Define zero based part of the multipart response."
        )]
        public int Part { get; set; } = 0;
        
        /// <summary>
        /// Decides which expression member is visible: JsonPath for the JsonPath value, XPath for
        /// the XPath value, and neither for None.
        /// </summary>
        [DataMember(Order = 5)]
        [JsonConfEditor(
            Label = "Response transformation", 
            DefaultValue = Transformation.None,
            HelpText = "Optional response transformation can be applied to HTTP response in order to extract or modify data that will be set as property value.",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'SetFromResponse' && .value == false }"
        )]
        public Transformation ResponseTransformation { get; set; } = Transformation.None;

        /// <summary>
        /// Shares Order 6 with XPath. ResponseTransformation shows only one of the two at a time,
        /// so a configuration normally fills just one.
        /// </summary>
        [DataMember(Order = 6, Name = "JsonPath")]
        [JsonConfEditor(Label = "JsonPath expression",
            TypeEditor = "placeholderText",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ResponseTransformation' && .value == 'JsonPath' } && ._children{ .key == 'SetFromResponse' && .value != false }}",
            HelpText = "JsonPath expression returning single or multiple json tokens.")]
        public string JsonPath { get; set; }

        [DataMember(Order = 6, Name = "XPath")]
        [JsonConfEditor(Label = "XPath expression",
            TypeEditor = "placeholderText",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ResponseTransformation' && .value == 'XPath' } && ._children{ .key == 'SetFromResponse' && .value != false }}",
            HelpText = "Xpath expression returning single or multiple xml nodes.")]
        public string XPath { get; set; }

        /// <summary>
        /// Date and Number both reveal ResultCulture, but only Date also reveals ResultFormat. A
        /// Number result therefore gets a culture but no format.
        /// </summary>
        [DataMember(Order = 7)]
        [JsonConfEditor(
            Label = "Result kind", 
            HelpText = "Kind of result.",
            DefaultValue = ResultKind.Text,
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'SetFromResponse' && .value == false }"
        )]
        public ResultKind ResultKind { get; set; } = ResultKind.Text;

        /// <summary>
        /// Shares Order 8 with ResultFormat and has no initializer, so it stays null unless
        /// configured.
        /// </summary>
        [DataMember(Order = 8)]
        [JsonConfEditor(Label = "Result culture",
            HelpText = "Result culture",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ResultKind' && (.value == 'Date' || .value == 'Number') } && ._children{ .key == 'SetFromResponse' && .value != false }}")]
        public string ResultCulture { get; set; }

        [DataMember(Order = 8)]
        [JsonConfEditor(Label = "Result format",
            HelpText = "Result format",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ResultKind' && .value == 'Date' } && ._children{ .key == 'SetFromResponse' && .value != false }}")]
        public string ResultFormat { get; set; }

        /// <summary>
        /// Array here, combined with ResultType SimpleValue, is what reveals ArrayToTextBehavior
        /// below.
        /// </summary>
        [DataMember(Order = 9)]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = ResultCardinality.Single,
            Label = "Result cardinality", 
            HelpText = "Expected result cardinality.",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'SetFromResponse' && .value == false }"
        )]
        public ResultCardinality ResultCardinality { get; set; } = ResultCardinality.Single;

        /// <summary>
        /// Drives most of the visibility below. ObjectLookup reveals the object type, class,
        /// property and search timeout. ValueListLookup reveals the parent and owner properties.
        /// Both lookup kinds can reveal the create and not-found options, depending on the mapping.
        /// </summary>
        [DataMember(Order = 10)]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = Integrations.MFilesPropertyType.None,
            Label = "Result M-Files property type",
            HelpText = "Specify what the result represents: simple value, object lookup or value list lookup.",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'SetFromResponse' && .value == false }"
        )]
        public Integrations.MFilesPropertyType ResultType { get; set; } = Integrations.MFilesPropertyType.None;

        /// <summary>
        /// Shown for object lookups mapped by name or by property. Required = false with AllowEmpty
        /// lets the configuration validate with no type chosen.
        /// </summary>
        [DataMember(Order = 13)]
        [JsonConfEditor(IsRequired = false,
            Label = "Result M-Files object type",
            Hidden = true,
            ShowWhen = ".parent{ " +
                           "._children{ .key == 'SetFromResponse' && .value != false } && " +
                           "._children{ .key == 'ResultType' && .value == 'ObjectLookup' } && " +
                           "._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectName' || .value == 'ObjectProperty' }}",
            HelpText = "Object type of results."
        )]
        [MFObjType(Required = false, AllowEmpty = true)]
        public MFIdentifier ResultObjectType { get; set; }

        /// <summary>
        /// FilterReferencePath points at the sibling ResultObjectType, so the class picker lists
        /// only classes of the chosen object type; the type has to be picked first. Declared
        /// virtual so a derived configuration can override it.
        /// </summary>
        [DataMember(Order = 14)]
        [JsonConfEditor(IsRequired = false)]
        [MFSubstructureReference(
            Label = "Result M-Files object class",
            Hidden = true,
            ShowWhen = ".parent{ " +
                           "._children{ .key == 'SetFromResponse' && .value != false } && " +
                           "._children{ .key == 'ResultType' && .value == 'ObjectLookup' } && " +
                           "._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectName' || .value == 'ObjectProperty' }}",
            HelpText = "Object class of results.",
            FilterReferencePath = ".parent._children{" +
                                      ".key == 'ResultObjectType' " +
                                  "}"
        )]
        [MFClass(Required = false, AllowEmpty = true)]
        public virtual MFIdentifier ResultObjectClass { get; set; }
        
        /// <summary>
        /// Starts as an empty MFIdentifier. It is shown only when the mapping is by object
        /// property, a narrower case than the type and class above.
        /// </summary>
        [DataMember(Order = 15)]
        [JsonConfEditor(Label = "Result M-Files object property",
            Hidden = true,
            ShowWhen = ".parent{ " +
                           "._children{ .key == 'SetFromResponse' && .value != false } && " +
                           "._children{ .key == 'ResultType' && .value == 'ObjectLookup' } && " +
                           "._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectProperty' }}",
            HelpText = "Object property of results.")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public MFIdentifier ResultObjectProperty { get; set; } = new MFIdentifier();
        
        /// <summary>
        /// Only applies to an array result written to a simple value. Choosing Concatenate reveals
        /// ItemsSeparator.
        /// </summary>
        [DataMember(Order = 16)]
        [JsonConfEditor(
            Label = "Array to text behavior", 
            HelpText = "Controls how array result of transformation is mapped to textual M-Files property.",
            DefaultValue = Integrations.ArrayToTextBehavior.TakeFirst,
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ " +
                           "._children{ .key == 'SetFromResponse' && .value != false } && " +
                           "._children{ .key == 'ResultCardinality' && .value == 'Array' } && " +
                           "._children{ .key == 'ResultType' && .value == 'SimpleValue' }}"
        )]
        public Integrations.ArrayToTextBehavior ArrayToTextBehavior { get; set; } = Integrations.ArrayToTextBehavior.TakeFirst;

        /// <summary>
        /// Default ";". Its ShowWhen tests only ArrayToTextBehavior and SetFromResponse, not
        /// ResultCardinality or ResultType.
        /// </summary>
        [DataMember(Order = 17)]
        [JsonConfEditor(Label = "Items separator",
            DefaultValue = ";",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{" +
                          "._children{.key == 'ArrayToTextBehavior' && .value == 'Concatenate' } && " +
                          "._children{ .key == 'SetFromResponse' && .value != false } " +
                       "}")]
        public string ItemsSeparator { get; set; } = ";";
        
        /// <summary>
        /// Shown for the name-based mappings: object lookups by name or by property, and value-list
        /// items by name. ThrowIfAnyItemNotFound covers the ID-based mappings instead.
        /// </summary>
        [DataMember(Order = 18)]
        [JsonConfEditor(Label = "Create if doesn't exist",
            Hidden = true,
            ShowWhen = ".parent{ " +
                           "._children{ .key == 'SetFromResponse' && .value != false } && " +
                           "._children{ .key == 'ResultType' && (.value == 'ObjectLookup' || .value == 'ValueListLookup') } && " +
                           "._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectName' || .value == 'ObjectProperty' } || " +
                           "._children{ .key == 'MapValueListLookupBy' && .value == 'ValueListItemName' }" +
                        "}",
            HelpText = "If property is lookup based, control whether specified object or value list item will be created if they don't exist in vault. For value lists, make sure that 'Allow users to add new values to this list' checkbox is enabled. Only objects without any required properties can be created this way, because only name and class properties will be set upon creation.",
            IsRequired = false,
            DefaultValue = false)]
        public bool CreateIfNotExists { get; set; } = false;

        /// <summary>
        /// Shown for ID-based mappings: object ID, external object ID, value-list item ID, GUID or
        /// external ID. It defaults to true in both the editor and the initializer.
        /// </summary>
        [DataMember(Order = 19)]
        [JsonConfEditor(Label = "Throw if all items don't exist",
            Hidden = true,
            ShowWhen = ".parent{ " +
                           "._children{ .key == 'SetFromResponse' && .value != false } && " +
                           "._children{ .key == 'ResultType' && (.value == 'ObjectLookup' || .value == 'ValueListLookup') } && " +
                           "._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectID' || .value == 'ExternalObjectID' } || " +
                           "._children{ .key == 'MapValueListLookupBy' && .value == 'ValueListItemID' || .value == 'ValueListItemGUID' || .value == 'ExternalValueListItemID' }" +
                        "}",
            HelpText = "If target property is lookup based, this setting controls whether all existing items will be added or not. " + 
                       "\n if at least one item doesn't exist in the target vault and this is set to true, then no item will be added to the lookup property.",
            IsRequired = false,
            DefaultValue = true)]
        public bool ThrowIfAnyItemNotFound { get; set; } = true;


        /// <summary>
        /// Shown together with OwnerProperty, only for value-list lookups mapped by item name. It
        /// has no initializer, so it stays null until configured.
        /// </summary>
        [DataMember(Order = 20)]
        [JsonConfEditor(Label = "Parent property",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ " +
                           "._children{ .key == 'SetFromResponse' && .value != false } && " +
                           "._children{ .key == 'ResultType' && .value == 'ValueListLookup' } && " +
                           "._children{ .key == 'MapValueListLookupBy' && .value == 'ValueListItemName' }" +
                       "}")]
        [MFPropertyDef(AllowEmpty = true)]
        public MFIdentifier ParentProperty { get; set; }

        /// <summary>
        /// Has the same visibility rule as ParentProperty and also stays null unless configured.
        /// </summary>
        [DataMember(Order = 21)]
        [JsonConfEditor(Label = "Owner property",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ " +
                           "._children{ .key == 'SetFromResponse' && .value != false } && " +
                           "._children{ .key == 'ResultType' && .value == 'ValueListLookup' } && " +
                           "._children{ .key == 'MapValueListLookupBy' && .value == 'ValueListItemName' }" +
                        "}")]
        [MFPropertyDef(AllowEmpty = true)]
        public MFIdentifier OwnerProperty { get; set; }

        /// <summary>
        /// The integer editor limits input to 1 through 90 seconds with 60 as default, and the
        /// initializer repeats 60. Shown only for object lookups mapped by name or by property.
        /// </summary>
        [DataMember(Order = 22)]
        [JsonConfIntegerEditor(Label = "Search timeout (sec)",
            DefaultValue = 60,
            Min = 1,
            Max = 90,
            IsRequired = false,
            HelpText = "Search timeout in seconds.",
            Hidden = true,
            ShowWhen = ".parent{ " +
                           "._children{ .key == 'SetFromResponse' && .value != false } && " +
                           "._children{ .key == 'ResultType' && .value == 'ObjectLookup' } && " +
                           "._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectName' || .value == 'ObjectProperty' }" +
                        "}")]
        public int SearchTimeout { get; set; } = 60;

        /// <summary>
        /// The vault property that receives the extracted result. It is hidden in static mode,
        /// where StaticProperty is edited instead, and starts as an empty MFIdentifier. Declared
        /// virtual so a derived configuration can override it.
        /// </summary>
        [DataMember(Order = 23)]
        [JsonConfEditor(
            Label = "Result property",
            HelpText = "Property to set.",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'SetFromResponse' && .value == false }"
        )]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public virtual MFIdentifier Property { get; set; } = new MFIdentifier();
    }
}
