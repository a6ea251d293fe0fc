/*
 * Describes one object to create and how to fill it. The object is built either manually from an
 * object type and class, or from a template that is a fixed object or one referenced by a property
 * of the source. It also lists property values to set, optional cross-references between the new
 * object, the source and a search result, and iteration settings. The ShowWhen and HideWhen paths
 * make the editor show only the members that fit the chosen Type and TemplateType.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using Fenleno.ExtensionKit.VAF.Common.Config;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.ObjectCreator.Config
{
    [DataContract]
    public class NewObject
    {
        /// <summary>
        /// An instance built in code starts with RenameFiles true, an empty Properties list and its
        /// own AdvancedSettings; the other fields start null or at their default value.
        /// </summary>
        private CreateType type;
        private TemplateType? templateType;
        private ObjectPicker templateObject;
        private MFIdentifier templateProperty;
        private MFIdentifier objType;
        private MFIdentifier @class;
        private bool renameFiles = true;
        private List<PropertySetterWithValueFrom> properties = new List<PropertySetterWithValueFrom>();
        private Reference objectRefOnNew;
        private Reference newObjectRefOnSource;
        private Reference newObjectRefOnSearchResult;
        private AdvancedSettings advancedSettings = new AdvancedSettings();

        /// <summary>
        /// Editor default is Manual; choosing FromTemplate shows the template members and hides
        /// ObjectType and ObjectClass.
        /// </summary>
        [DataMember(Order = 1, Name = "Type")]
        [JsonConfEditor(IsRequired = false, DefaultValue = "Manual", HelpText = "Create object manually, or from template.")]
        public CreateType Type { get => type; set => type = value; }

        /// <summary>
        /// Nullable, so no template kind is set until one is chosen; TemplateObject appears only
        /// for FromTemplate with StaticObject, and TemplateProperty only for FromTemplate with
        /// ReferenceOnSource.
        /// </summary>
        [DataMember(Order = 2, Name = "TemplateType")]
        [JsonConfEditor(IsRequired = false, Label = "Template type", DefaultValue = null, HelpText = "Type of template: static object or reference on source object.", Hidden = true, ShowWhen = ".parent._children{ .key == 'Type' && .value == 'FromTemplate' }")]
        public TemplateType? TemplateType { get => templateType; set => templateType = value; }

        /// <summary>
        /// TemplateObject, TemplateProperty and ObjectType all share Order 3; data contract
        /// ordering breaks such ties by member name, so they are written as ObjectType,
        /// TemplateObject, TemplateProperty.
        /// </summary>
        [DataMember(Order = 3, Name = "TemplateObject")]
        [JsonConfEditor(IsRequired = false, Label = "Template object", Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'Type' && .value == 'FromTemplate') } && ._children{ (.key == 'TemplateType' && .value == 'StaticObject') } }")]
        public ObjectPicker TemplateObject { get => templateObject; set => templateObject = value; }

        /// <summary>
        /// Used instead of TemplateObject when the template is read from a property of the source
        /// object.
        /// </summary>
        [DataMember(Order = 3, Name = "TemplateProperty")]
        [MFPropertyDef(AllowEmpty = true, Required = false)]
        [JsonConfEditor(HelpText = "Reference to template.", Label = "Template property", Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'Type' && .value == 'FromTemplate') } && ._children{ (.key == 'TemplateType' && .value == 'ReferenceOnSource') } }")]
        public MFIdentifier TemplateProperty { get => templateProperty; set => templateProperty = value; }

        /// <summary>
        /// The property name ObjType differs from its stored key ObjectType; the ObjectClass filter
        /// path looks up the key ObjectType, so changing that Name would break the class filter.
        /// </summary>
        [DataMember(Order = 3, Name = "ObjectType")]
        [MFObjType(AllowEmpty = true, Required = false)]
        [JsonConfEditor(HelpText = "Type of created object.", Label = "Object type", Hidden = false, HideWhen = ".parent._children{.key == 'Type' && .value != 'Manual' }")]
        public MFIdentifier ObjType { get => objType; set => objType = value; }

        /// <summary>
        /// The class list is filtered by the sibling ObjectType value, and like ObjectType it is
        /// hidden whenever Type is not Manual.
        /// </summary>
        [DataMember(Order = 4, Name = "ObjectClass")]
        [MFSubstructureReference(FilterReferencePath = ".parent._children{.key == 'ObjectType' }", HideWhen = ".parent._children{.key == 'Type' && .value == 'FromTemplate'}")]
        [MFClass(AllowEmpty = true, Required = false)]
        [JsonConfEditor(HelpText = "Class of created object.", Label = "Object class", Hidden = false, HideWhen = ".parent._children{.key == 'Type' && .value != 'Manual' }")]
        public MFIdentifier Class { get => @class; set => @class = value; }

        /// <summary>
        /// Shown only for template-based creation; true both as the editor default and through the
        /// field initializer.
        /// </summary>
        [DataMember(Order = 5, Name = "RenameFiles")]
        [JsonConfEditor(IsRequired = false, DefaultValue = true, Label = "Rename template files", HelpText = "Rename those template files whose name is equal to template's title to new object's title.", Hidden = true, ShowWhen = ".parent._children{ .key == 'Type' && .value == 'FromTemplate' }")]
        public bool RenameFiles { get => renameFiles; set => renameFiles = value; }

        [DataMember(Order = 10, Name = "Properties")]
        [JsonConfEditor(ChildName = "PropertyValue", Label = "Properties", HelpText = "Properties that will be set on created object.")]
        public List<PropertySetterWithValueFrom> Properties { get => this.properties; set => this.properties = value; }

        /// <summary>
        /// The stored key SourceReferenceOnNewObject differs from the property and field names, so
        /// renaming those leaves saved configuration readable, while changing the Name would not.
        /// </summary>
        [DataMember(Order = 13, Name = "SourceReferenceOnNewObject")]
        [JsonConfEditor(Label = "Add source reference on new object", IsRequired = false, HelpText = "Add source object as property on new object.")]
        public Reference SourceObjectRefOnNew { get => objectRefOnNew; set => objectRefOnNew = value; }

        [DataMember(Order = 14, Name = "NewObjectReferenceOnSource")]
        [JsonConfEditor(Label = "Add new object reference on source", IsRequired = false, HelpText = "Add new object as property on source object.")]
        public Reference NewObjectRefOnSource { get => newObjectRefOnSource; set => newObjectRefOnSource = value; }

        [DataMember(Order = 15, Name = "NewObjectReferenceOnSearchResult")]
        [JsonConfEditor(IsRequired = false, Label = "Add new object reference on search result", HelpText = "Add new object as property on search result object.")]
        public Reference NewObjectRefOnSearchResult { get => newObjectRefOnSearchResult; set => newObjectRefOnSearchResult = value; }

        [DataMember(Order = 16, Name = "AdvancedSettings")]
        [JsonConfEditor(IsRequired = false, Label = "Advanced settings")]
        public AdvancedSettings AdvancedSettings { get => advancedSettings; set => advancedSettings = value; }
    }

    /// <summary>
    /// Groups the iteration options for a new object. The datatype filters limit the iterator to
    /// multi-select lookups, the item target to single or multi-select lookups, and the index
    /// target to 32- or 64-bit integers.
    /// </summary>
    [DataContract]
    public class AdvancedSettings
    {
        private MFIdentifier iteratorProperty;
        private MFIdentifier iteratorItemProperty;
        private MFIdentifier iteratorIndexProperty;

        [DataMember(Order = 1, Name = "IteratorProperty")]
        [JsonConfEditor(Label = "Iterator property", HelpText = "If set, any configured new object will ")]
        [MFPropertyDef(Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup }, AllowEmpty = true, Required = false)]
        public MFIdentifier IteratorProperty { get => iteratorProperty; set => iteratorProperty = value; }

        /// <summary>
        /// Shown only when the sibling IteratorProperty value is not 'null'.
        /// </summary>
        [DataMember(Order = 2, Name = "IteratorItemProperty")]
        [MFPropertyDef(Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup, MFilesAPI.MFDataType.MFDatatypeLookup }, AllowEmpty = true, Required = false)]
        [JsonConfEditor(HelpText = "Property that will store current iterator item.", Label = "Iterator item property", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'IteratorProperty' && .value != 'null' } }")]
        public MFIdentifier IteratorItemProperty { get => iteratorItemProperty; set => iteratorItemProperty = value; }

        /// <summary>
        /// Uses the same visibility condition as IteratorItemProperty.
        /// </summary>
        [DataMember(Order = 3, Name = "IteratorIndexProperty")]
        [MFPropertyDef(Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeInteger, MFilesAPI.MFDataType.MFDatatypeInteger64 }, AllowEmpty = true, Required = false)]
        [JsonConfEditor(HelpText = "Property that will store current iterator index.", Label = "Iterator index property", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'IteratorProperty' && .value != 'null' } }")]
        public MFIdentifier IteratorIndexProperty { get => iteratorIndexProperty; set => iteratorIndexProperty = value; }
    }
}
