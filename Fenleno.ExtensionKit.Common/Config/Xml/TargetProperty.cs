/*
 * Configures how one M-Files property is set: either from an XML document through an XPath
 * expression, or from a static property setter. SetFromXml is the switch. The XML-side members are
 * hidden in the editor behind conditions on it and on sibling values such as ResultType,
 * ResultCardinality and ResultKind. StaticProperty is shown only when SetFromXml is false. Several
 * members redeclare base-class members with new, so the value read depends on whether the
 * reference is typed as this class or as LookupResultTypeBase.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Config.Http;

namespace Fenleno.ExtensionKit.Common.Config.Xml
{
    /// <summary>
    /// The editor titles each list entry with the value stored under the Label key, which is the
    /// Name property.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Label")]
    public class TargetProperty : LookupResultTypeBase
    {
        /// <summary>
        /// Serialized as Label rather than Name. Renaming the C# property keeps stored data
        /// readable, but changing the DataMember name would not.
        /// </summary>
        [DataMember(Order = 0, Name = "Label")]
        [TextEditor(IsRequired = false, HelpText = "Unique action name.")]
        public virtual string Name { get; set; }

        /// <summary>
        /// A plain bool, so an absent value reads as false, which selects the static-property path
        /// and shows StaticProperty.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(SetFromXml))]
        [JsonConfEditor(
            Label = "Set property from Xml file",
            HelpText = "Choose whether to set the property from the Xml file or as a static property from existing objects in the vault.",
            IsRequired = true)]
        public virtual bool SetFromXml { get; set; }

        #region Set values from xml properties

        /// <summary>
        /// Held as EkPlaceholderText rather than a plain string. Per the help text it may select
        /// one node or many, and ResultCardinality states which is expected.
        /// </summary>
        [DataMember(Order = 3, Name = nameof(XPath))]
        [JsonConfEditor(
            Label = "XPath expression",
            IsRequired = false,
            Hidden = true,
            ShowWhen = @".parent{._children{ .key == 'SetFromXml' && (.value == true || !.value ) } }",
            HelpText = "Xpath expression returning single or multiple xml nodes.")]
        public EkPlaceholderText XPath { get; set; }

        /// <summary>
        /// Off by default in the editor. When enabled, entities in the extracted text are turned
        /// back into characters, as the help text describes.
        /// </summary>
        [DataMember(Order = 4, Name = nameof(UnescapeXml))]
        [JsonConfEditor(
            Label = "Unescape XML characters",
            IsRequired = false,
            Hidden = true,
            DefaultValue = false,
            ShowWhen = @".parent{._children{ .key == 'SetFromXml' && (.value == true || !.value ) } }",
            HelpText = "If enabled, XML entities like &amp, &quot etc., are converted back to their character values.")]
        public bool UnescapeXml { get; set; }

        /// <summary>
        /// Declared with new, so it hides the inherited ResultKind: code holding a
        /// LookupResultTypeBase reference reads the base member, not this one. The editor default
        /// is Text.
        /// </summary>
        [DataMember(Order = 5, Name = nameof(ResultKind))]
        [JsonConfEditor(
            Label = "Result kind",
            HelpText = "Kind of result.",
            DefaultValue = ResultKind.Text,
            Hidden = true,
            ShowWhen = @".parent{._children{ .key == 'SetFromXml' && (.value == true || !.value ) } }")]
        public new ResultKind ResultKind { get; set; }

        /// <summary>
        /// Also hides the base member. It is shown only when ResultKind is Date or Number, in
        /// addition to the SetFromXml condition.
        /// </summary>
        [DataMember(Order = 6, Name = nameof(ResultCulture))]
        [JsonConfEditor(
            Label = "Result culture",
            HelpText = "Result culture",
            IsRequired = false,
            Hidden = true,
            ShowWhen = @".parent{._children{.key == 'ResultKind' && (.value == 'Date' || .value == 'Number') } && ._children{ .key == 'SetFromXml' && (.value == true || !.value ) }}")]
        public new string ResultCulture { get; set; }

        /// <summary>
        /// Shown only when ResultKind is Date, so a format is edited for dates but not for numbers.
        /// </summary>
        [DataMember(Order = 7, Name = nameof(ResultFormat))]
        [JsonConfEditor(
            Label = "Result format",
            HelpText = "Result format",
            IsRequired = false,
            Hidden = true,
            ShowWhen = @".parent{._children{.key == 'ResultKind' && .value == 'Date' } && ._children{ .key == 'SetFromXml' && (.value == true || !.value ) }}")]
        public new string ResultFormat { get; set; }

        /// <summary>
        /// The editor default is Single. Choosing Array, together with a SimpleValue ResultType,
        /// reveals ArrayToTextBehavior.
        /// </summary>
        [DataMember(Order = 8, Name = nameof(ResultCardinality))]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = ResultCardinality.Single,
            Label = "Result cardinality",
            HelpText = "Expected result cardinality.",
            Hidden = true,
            ShowWhen = @".parent._children{ .key == 'SetFromXml' && (.value == true || !.value ) }")]
        public new ResultCardinality ResultCardinality { get; set; }

        /// <summary>
        /// The editor default is None. ObjectLookup reveals the result object type, class,
        /// property, search timeout and empty-value mapping. ValueListLookup reveals the parent and
        /// owner properties, and either lookup type can reveal CreateIfNotExists and
        /// ThrowIfAnyItemNotFound.
        /// </summary>
        [DataMember(Order = 9, Name = nameof(ResultType))]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = MFilesPropertyType.None,
            Label = "Result M-Files property type",
            HelpText = "Specify what the result represents: simple value, object lookup or value list lookup.",
            Hidden = true,
            ShowWhen = @".parent._children{ .key == 'SetFromXml' && (.value == true || !.value ) }")]
        public new MFilesPropertyType ResultType { get; set; }

        /// <summary>
        /// AllowEmpty lets the reference stay unset. It is also the filter source for
        /// ResultObjectClass, so the class picker lists only classes of the chosen type.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(ResultObjectType))]
        [MFObjType(Required = false, AllowEmpty = true)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Result M-Files object type",
            Hidden = true,
            ShowWhen = @".parent{ ._children{ .key == 'SetFromXml' && (.value != false || !.value ) } && ._children{ .key == 'ResultType' && .value == 'ObjectLookup' }}",
            HelpText = "Type of objects contained in property we are setting.")]
        public new MFIdentifier ResultObjectType { get; set; }

        /// <summary>
        /// FilterReferencePath ties the class list to the sibling ResultObjectType. The member is
        /// both new and virtual: it hides the base member while still letting subclasses override
        /// it.
        /// </summary>
        [DataMember(Order = 11, Name = nameof(ResultObjectClass))]
        [MFClass(Required = false, AllowEmpty = true)]
        [MFSubstructureReference(
            Label = "Result M-Files object class",
            Hidden = true,
            FilterReferencePath = ".parent._children{.key == 'ResultObjectType' }",
            ShowWhen = @".parent{ ._children{ .key == 'SetFromXml' && (.value != false || !.value ) } && ._children{ .key == 'ResultType' && .value == 'ObjectLookup' }}",
            HelpText = "Class of objects contained in property we are setting.")]
        [JsonConfEditor(IsRequired = false)]
        public new virtual MFIdentifier ResultObjectClass { get; set; }

        /// <summary>
        /// Shown only when ResultType is ObjectLookup and the sibling MapObjectLookupBy value is
        /// ObjectProperty. It starts as an empty MFIdentifier rather than null.
        /// </summary>
        [DataMember(Order = 14, Name = nameof(ResultObjectProperty))]
        [JsonConfEditor(
            Label = "Result M-Files object property",
            Hidden = true,
            ShowWhen = @".parent{ ._children{ .key == 'SetFromXml' && (.value != false || !.value ) } && ._children{ .key == 'ResultType' && .value == 'ObjectLookup' } && ._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectProperty' }}",
            HelpText = "Object property we are mapping by, found on result object configured above.")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public new MFIdentifier ResultObjectProperty { get; set; } = new MFIdentifier();

        /// <summary>
        /// The initializer names the enum through the Integrations namespace, making the type
        /// explicit while a property of the same name is in scope. Its TakeFirst value matches the
        /// editor default.
        /// </summary>
        [DataMember(Order = 15, Name = nameof(ArrayToTextBehavior))]
        [JsonConfEditor(
            Label = "Array to text behavior",
            HelpText = "Controls how array result of transformation is mapped to textual M-Files property.",
            DefaultValue = ArrayToTextBehavior.TakeFirst,
            IsRequired = false,
            Hidden = true,
            ShowWhen = @".parent{ ._children{ .key == 'SetFromXml' && (.value == true || !.value ) } && ._children{ .key == 'ResultCardinality' && .value == 'Array' } && ._children{ .key == 'ResultType' && .value == 'SimpleValue' }}")]
        public new ArrayToTextBehavior ArrayToTextBehavior { get; set; } = Integrations.ArrayToTextBehavior.TakeFirst;

        /// <summary>
        /// Shown when ArrayToTextBehavior is Concatenate. A semicolon is both the initializer and
        /// the editor default.
        /// </summary>
        [DataMember(Order = 16, Name = nameof(ItemsSeparator))]
        [JsonConfEditor(
            Label = "Items separator",
            DefaultValue = ";",
            IsRequired = false,
            Hidden = true,
            ShowWhen = @".parent{._children{.key == 'ArrayToTextBehavior' && .value == 'Concatenate' } && ._children{ .key == 'SetFromXml' && (.value == true || !.value ) } }")]
        public string ItemsSeparator { get; set; } = ";";

        /// <summary>
        /// Order 195 places it after every other member of this class when serialized, even though
        /// it is declared inside the XML region. It defaults to true in both the initializer and
        /// the editor.
        /// </summary>
        [DataMember(Order = 195, Name = nameof(TryToMapEmptyValue))]
        [JsonConfEditor(
            Label = "Try to map empty value",
            DefaultValue = true,
            Hidden = true,
            ShowWhen = @".parent{ ._children{ .key == 'SetFromXml' && (.value == true || !.value ) } && ._children{.key == 'ResultType' && .value == 'ObjectLookup' } && ._children{.key == 'MapObjectLookupBy' && .value == 'ObjectProperty' } }",
            HelpText = "If object lookup we are mapping by produces empty or non-existing value in vault, whether to try to map this (search for result objects containing an empty lookup property).")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public bool TryToMapEmptyValue { get; set; } = true;
        #endregion

        #region Create objects
        /// <summary>
        /// Shown for ObjectLookup, or for ValueListLookup when MapValueListLookupBy is
        /// ValueListItemName or absent. Per the help text, only name and class are set when an
        /// object is created, so classes with other required properties cannot be created this way.
        /// </summary>
        [DataMember(Order = 17, Name = nameof(CreateIfNotExists))]
        [JsonConfEditor(
            Label = "Create if doesn't exist",
            Hidden = true,
            ShowWhen = @".parent{ (.parent._children{ .key == 'SetFromXml' && .value != false } || !.parent._children{ .key == 'SetFromXml' }) && (._children{ .key == 'ResultType' && .value == 'ObjectLookup' } || (._children{ .key == 'ResultType' && .value == 'ValueListLookup' } && (._children{ .key == 'MapValueListLookupBy' && .value == 'ValueListItemName' } || !.parent._children{ .key == 'MapValueListLookupBy' })))}",
            HelpText = "If property is lookup based, control whether specified object or value list item will be created if they don't exist in vault. For value lists, make sure that 'Allow users to add new values to this list' checkbox is enabled. Only objects without any required properties can be created this way, because only name and class properties will be set upon creation.",
            IsRequired = false,
            DefaultValue = false)]
        public bool CreateIfNotExists { get; set; }
        #endregion

        #region Value list values by parent properties
        /// <summary>
        /// Shown for either lookup type while CreateIfNotExists is off. Per the help text, true
        /// means a single missing item leaves the whole lookup unset. It defaults to true.
        /// </summary>
        [DataMember(Order = 18, Name = nameof(ThrowIfAnyItemNotFound))]
        [JsonConfEditor(
            Label = "Throw if all items don't exist",
            Hidden = true,
            ShowWhen = @".parent{ ._children{ .key == 'SetFromXml' && (.value == true || !.value ) } && ._children{ .key == 'ResultType' && (.value == 'ObjectLookup' || .value == 'ValueListLookup') } && ._children{ .key == 'CreateIfNotExists' && (.value == false || !.value) } }",
            HelpText = "If target property is lookup based, this setting controls whether all existing items will be added or not. \n if at least one item doesn't exist in the target vault and this is set to true, then no item will be added to the lookup property.",
            IsRequired = false,
            DefaultValue = true)]
        public bool ThrowIfAnyItemNotFound { get; set; } = true;

        /// <summary>
        /// Shares its visibility rule with OwnerProperty: a ValueListLookup mapped by item name, or
        /// with no MapValueListLookupBy entry. AllowEmpty lets it stay unset.
        /// </summary>
        [DataMember(Order = 19, Name = nameof(ParentProperty))]
        [JsonConfEditor(
            Label = "Parent property",
            IsRequired = false,
            Hidden = true,
            ShowWhen = @".parent{ (.parent._children{ .key == 'SetFromXml' && .value != false } || !.parent._children{ .key == 'SetFromXml' }) && ._children{ .key == 'ResultType' && .value == 'ValueListLookup' } && (._children{ .key == 'MapValueListLookupBy' && .value == 'ValueListItemName' } || !.parent._children{ .key == 'MapValueListLookupBy' })}")]
        [MFPropertyDef(AllowEmpty = true)]
        public MFIdentifier ParentProperty { get; set; }

        /// <summary>
        /// Same editor condition as ParentProperty; it may be left empty.
        /// </summary>
        [DataMember(Order = 23, Name = nameof(OwnerProperty))]
        [JsonConfEditor(
            Label = "Owner property",
            IsRequired = false,
            Hidden = true,
            ShowWhen = @".parent{ (.parent._children{ .key == 'SetFromXml' && .value != false } || !.parent._children{ .key == 'SetFromXml' }) && ._children{ .key == 'ResultType' && .value == 'ValueListLookup' } && (._children{ .key == 'MapValueListLookupBy' && .value == 'ValueListItemName' } || !.parent._children{ .key == 'MapValueListLookupBy' })}")]
        [MFPropertyDef(AllowEmpty = true)]
        public MFIdentifier OwnerProperty { get; set; }
        #endregion

        #region Lookup specific search settings
        /// <summary>
        /// The editor limits the value to 1 through 90 seconds, with a default of 60. The
        /// auto-property itself does no range check, so values set in code or raw JSON are not
        /// clamped.
        /// </summary>
        [DataMember(Order = 24, Name = nameof(SearchTimeout))]
        [JsonConfIntegerEditor(Label = "Search timeout (sec)",
            DefaultValue = 60,
            Min = 1,
            Max = 90,
            IsRequired = false,
            HelpText = "Search timeout in seconds.",
            Hidden = true,
            ShowWhen = @".parent{ (.parent._children{ .key == 'SetFromXml' && .value != false } || !.parent._children{ .key == 'SetFromXml' }) && ._children{ .key == 'ResultType' && .value == 'ObjectLookup' }}")]
        public int SearchTimeout { get; set; } = 60;
        #endregion

        /// <summary>
        /// The property being set on the object. It starts as an empty MFIdentifier and is virtual,
        /// so subclasses may override it.
        /// </summary>
        [DataMember(Order = 25, Name = nameof(Property))]
        [JsonConfEditor(
            Label = "Result property",
            HelpText = "Property to set.",
            Hidden = true,
            ShowWhen = @".parent._children{ .key == 'SetFromXml' && (.value == true || !.value ) }")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public virtual MFIdentifier Property { get; set; } = new MFIdentifier();

        #region Set values from static properties

        /// <summary>
        /// Declared last but given Order 2, so in serialized output it sits between SetFromXml and
        /// XPath. It is shown only when SetFromXml is false and starts as a new
        /// PropertySetterWithUpdateBehavior.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(StaticProperty))]
        [JsonConfEditor(
            Label = "Static property",
            Hidden = true,
            ShowWhen = @".parent._children{ .key == 'SetFromXml' && .value == false }",
            HelpText = "Properties that are not extracted from Xml file. \nProperties will be set on source. \nCan be either static or dynamic, referencing properties from source.")]
        public PropertySetterWithUpdateBehavior StaticProperty { get; set; } = new PropertySetterWithUpdateBehavior();
        #endregion
    }
}
