/*
 * Defines one object to create when a rule fires. It is either built manually from an object type
 * and class, or copied from template objects found statically, through a source property, or by
 * search. It also lists the properties to set, the template properties to strip, the duplicate
 * checks, and the references to write between the new object, the source and search results. The
 * Type and TemplateType values decide which template fields the editor shows. PropertiesForRemoval
 * returns the removal list only for template-based creation.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Config
{
    [DataContract]
    public class NewObject
    {
        /// <summary>
        /// Manual is the editor default. The value is stored under the key Type, which the ShowWhen
        /// and HideWhen expressions below test.
        /// </summary>
        [JsonConfEditor(IsRequired = false, DefaultValue = CreateType.Manual, HelpText = "Create object manually, or from another object - template. " +
            "\nNote that template can be any arbitrary object, it does not need to be marked as template in M-Files in order to be used as object creator template.")]
        [DataMember(Order = 1, Name = "Type")]
        public CreateType CreateType { get; set; }

        /// <summary>
        /// Shown only when Type is FromTemplate. Its value picks which of the three following
        /// template selectors is displayed.
        /// </summary>
        [JsonConfEditor(IsRequired = false, Label = "Template", DefaultValue = TemplateType.Source, HelpText = "Controls how template object is found: statically, by reference on source object, or by search.", Hidden = true, ShowWhen = ".parent._children{ .key == 'Type' && .value == 'FromTemplate' }")]
        [DataMember(Order = 2, Name = "TemplateType")]
        public TemplateType TemplateType { get; set; }

        [JsonConfEditor(IsRequired = false, Label = "Template object", HelpText = "Static template object selector.", Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'Type' && .value == 'FromTemplate') } && ._children{ (.key == 'TemplateType' && .value == 'StaticObject') } }")]
        [DataMember(Order = 3, Name = "TemplateObject")]
        public ObjectPicker TemplateObject { get; set; } = null;

        /// <summary>
        /// When the reference holds several objects, each one serves as a template, so one source
        /// can yield several new objects.
        /// </summary>
        [JsonConfEditor(Label = "Template property", HelpText = "Template reference on source object. " +
            "\nIf multiple objects are referenced, each will be used as template for new object creation.", Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'Type' && .value == 'FromTemplate') } && ._children{ (.key == 'TemplateType' && .value == 'ReferenceOnSource') } }")]
        [DataMember(Order = 3, Name = "TemplateProperty")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public MFIdentifier TemplateProperty { get; set; } = null;

        /// <summary>
        /// Likewise, every object the search returns is used as a template.
        /// </summary>
        [JsonConfEditor(IsRequired = false, Label = "Search conditions", HelpText = "Conditions for finding template object. " +
            "\nIf multiple objects are found, each will be used as template for new object creation.", Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'Type' && .value == 'FromTemplate') } && ._children{ (.key == 'TemplateType' && .value == 'SearchResult') } }")]
        [DataMember(Order = 3, Name = "TemplateSearch")]
        public Filter SearchForObject { get; set; }


        /// <summary>
        /// Hidden whenever Type is not Manual. The class selector below uses its
        /// FilterReferencePath to offer only classes of the object type chosen here.
        /// </summary>
        [JsonConfEditor(HelpText = "Type of created object.", Label = "Object type", Hidden = false, HideWhen = ".parent._children{.key == 'Type' && .value != 'Manual' }")]
        [DataMember(Order = 3, Name = "ObjectType")]
        [MFObjType(Required = false, AllowEmpty = true)]
        public MFIdentifier ObjType { get; set; }


        [DataMember(Order = 4, Name = "ObjectClass")]
        [MFClass(Required = false, AllowEmpty = true)]
        [MFSubstructureReference(Label = "Object class", FilterReferencePath = ".parent._children{.key == 'ObjectType' }", Hidden = false, HideWhen = ".parent._children{.key == 'Type' && .value != 'Manual' }")]
        public MFIdentifier Class { get; set; }

        /// <summary>
        /// Only files whose name equals the template's title are renamed to the new object's title.
        /// Files with other names keep them.
        /// </summary>
        [JsonConfEditor(IsRequired = false, DefaultValue = true, Label = "Rename template files", HelpText = "Rename those template files whose name is equal to template's title to new object's title.", Hidden = true, ShowWhen = ".parent._children{ .key == 'Type' && .value == 'FromTemplate' }")]
        [DataMember(Order = 5, Name = "RenameFiles")]
        public bool RenameFiles { get; set; } = true;

        [JsonConfEditor(IsRequired = false, Label = "Single file", DefaultValue = true, HelpText = "Whether document type objects will be created as single or multi file objects.")]
        [DataMember(Order = 6, Name = "SingleFile")]
        public bool SingleFile { get; set; } = true;

        /// <summary>
        /// Off by default. When true, the editor reveals DuplicateDetectionRules, each a set of
        /// properties that must be unique for the object type.
        /// </summary>
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Duplicates detection", HelpText = "Whether to check for duplicates when importing objects.")]
        [DataMember(Order = 7, Name = "CheckForDuplicates")]
        public bool CheckForDuplicates { get; set; } = false;

        [JsonConfEditor(IsRequired = false, Label = "Duplicates detection rules", HelpText = "Sets of properties that must be unique for object of specified type.", ChildName = "Duplicates detection rule",  Hidden = true, ShowWhen = ".parent._children{.key == 'CheckForDuplicates' && .value == true }")]
        [DataMember(Order = 8, Name = "DuplicateDetectionRules")]
        public IEnumerable<DuplicateDetectionRule> DuplicateDetectionRules { get; set; } = null;

        /// <summary>
        /// Each entry sets one property on the created object.
        /// </summary>
        [JsonConfEditor(ChildName = "PropertyValue", Label = "Properties", HelpText = "Properties that will be set on created object.")]
        [DataMember(Order = 10, Name = "Properties")]
        public List<PropertySetterWithValueFrom> Properties { get; set; }

        /// <summary>
        /// This raw list stays serialized even when Type is Manual, so read PropertiesForRemoval to
        /// respect the creation type.
        /// </summary>
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(ChildName = "Property", Label = "Properties for removal", HelpText = "Template object properties that will be removed from created object.", Hidden = true, ShowWhen = ".parent._children{ .key == 'Type' && .value == 'FromTemplate' }")]
        [DataMember(Order = 11, Name = "PropertiesForRemoval")]
        public List<MFIdentifier> RemoveTemplateProperties { get; set; }

        [IgnoreDataMember]
        public List<MFIdentifier> PropertiesForRemoval
        {
            get
            {
                // For any creation type other than FromTemplate this returns null, so leftover
                // removal entries are ignored. For FromTemplate the stored list is returned as is,
                // and it may itself be null.
                if (CreateType != CreateType.FromTemplate)
                    return null;

                return RemoveTemplateProperties;
            }
        }

        /// <summary>
        /// Writes the source object into the chosen lookup on the new object.
        /// </summary>
        [JsonConfEditor(Label = "Add source reference on new object", IsRequired = false, HelpText = "Add source object as property on new object.")]
        [DataMember(Order = 13, Name = "SourceReferenceOnNewObject")]
        public Reference SourceObjectRefOnNew { get; set; }
        /// <summary>
        /// The reverse direction: the new object is written into a lookup on the source, using this
        /// Reference's multi-select behaviour.
        /// </summary>
        [JsonConfEditor(Label = "Add new object reference on source", IsRequired = false, HelpText = "Add new object as property on source object.")]
        [DataMember(Order = 14, Name = "NewObjectReferenceOnSource")]
        public Reference NewObjectRefOnSource { get; set; }

        [JsonConfEditor(IsRequired = false, Label = "Add new object reference on search result", HelpText = "Add new object as property on search result object.")]
        [DataMember(Order = 15, Name = "NewObjectReferenceOnSearchResult")]
        public Reference NewObjectRefOnSearchResult { get; set; }

        /// <summary>
        /// Starts as an empty AdvancedSettings whose iterator property is null, meaning no
        /// iteration.
        /// </summary>
        [JsonConfEditor(IsRequired = false, Label = "Advanced settings")]
        [DataMember(Order = 16, Name = "AdvancedSettings")]
        public AdvancedSettings AdvancedSettings { get; set; } = new AdvancedSettings();
    }
}
