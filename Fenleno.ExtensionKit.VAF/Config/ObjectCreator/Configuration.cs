/*
 * Configuration model for rules that create objects when a trigger fires. Configuration holds
 * groups of CreateObjectRule, and each rule pairs a trigger, with optional monitored properties,
 * with a list of NewObject entries plus error handling and execution mode. A NewObject is built
 * either manually from an object type and class, or from a template taken from a fixed object or
 * from a property of the source object. It then gets property setters, reference links between the
 * source, the new object and a search result, and iterator settings. ShowWhen and HideWhen
 * expressions tie each member's visibility in the editor to sibling values such as Type and
 * TemplateType.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Config.Common;

using ObjectCreatorConfig = Fenleno.ExtensionKit.VAF.ObjectCreator.Config;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.ObjectCreator
{
    /// <summary>
    /// Iterator settings for a NewObject. The item and index properties are shown only when
    /// IteratorProperty is set, which the ShowWhen expressions test by comparing its value with the
    /// string 'null'.
    /// </summary>
    [DataContract]
    public class AdvancedSettings
    {
        /// <summary>
        /// Only multi-select lookup properties can be chosen here, and the value may be left empty.
        /// </summary>
        [DataMember(Order = 1, Name = "IteratorProperty")]
        [JsonConfEditor(Label = "Iterator property", HelpText = "If set, any configured new object will ")]
        [MFPropertyDef(Datatypes = new [] { MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup }, AllowEmpty = true, Required = false)]
        public MFIdentifier IteratorProperty { get; set; }

        /// <summary>
        /// Accepts single-select or multi-select lookups for the item that is currently being
        /// processed.
        /// </summary>
        [DataMember(Order = 2, Name = "IteratorItemProperty")]
        [MFPropertyDef(Datatypes = new[] { MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup, MFilesAPI.MFDataType.MFDatatypeLookup }, AllowEmpty = true, Required = false)]
        [JsonConfEditor(
            HelpText = "Property that will store current iterator item.", 
            Label = "Iterator item property", 
            Hidden = true, 
            ShowWhen = ".parent{ ._children{ .key == 'IteratorProperty' && .value != 'null' } }")]
        public MFIdentifier IteratorItemProperty { get; set; }

        /// <summary>
        /// Restricted to integer or 64-bit integer properties so that it can hold the item's index.
        /// </summary>
        [DataMember(Order = 3, Name = "IteratorIndexProperty")]
        [MFPropertyDef(Datatypes = new[] { MFilesAPI.MFDataType.MFDatatypeInteger, MFilesAPI.MFDataType.MFDatatypeInteger64 }, AllowEmpty = true, Required = false)]
        [JsonConfEditor(
            HelpText = "Property that will store current iterator index.", 
            Label = "Iterator index property", 
            Hidden = true, 
            ShowWhen = ".parent{ ._children{ .key == 'IteratorProperty' && .value != 'null' } }")]
        public MFIdentifier IteratorIndexProperty { get; set; }
    }

    /// <summary>
    /// Object creator module configuration. RuleGroups is overridden only to attach data member
    /// order 2 and editor attributes, while the value itself is stored in the base class.
    /// </summary>
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<CreateObjectRule, AdvancedModuleSettings>
    {
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override IEnumerable<RuleGroup<CreateObjectRule>> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
    }

    [DataContract]
    public class NewObject
    {
        /// <summary>
        /// In the editor, Type defaults to Manual. Its value decides whether the template members
        /// or the ObjectType and Class members are visible.
        /// </summary>
        [DataMember(Order = 1, Name = "Type")]
        [JsonConfEditor(IsRequired = false, DefaultValue = "Manual", HelpText = "Create object manually, or from template.")]
        public CreateType Type { get; set; }

        /// <summary>
        /// Nullable so that it can stay unset when objects are created manually.
        /// </summary>
        [DataMember(Order = 2, Name = "TemplateType")]
        [JsonConfEditor(
            IsRequired = false, 
            Label="Template type",
            DefaultValue = null, 
            HelpText = "Type of template: static object or reference on source object.", 
            Hidden = true, 
            ShowWhen = ".parent._children{ .key == 'Type' && .value == 'FromTemplate' }")]
        public TemplateType? TemplateType { get; set; }
        
        /// <summary>
        /// Visible only when Type is FromTemplate and TemplateType is StaticObject, so it is hidden
        /// for the ReferenceOnSource choice.
        /// </summary>
        [DataMember(Order = 3, Name = "TemplateObject")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Template object",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ (.key == 'Type' && .value == 'FromTemplate') } && ._children{ (.key == 'TemplateType' && .value == 'StaticObject') } }")]
        public ObjectPicker TemplateObject { get; set; }


        /// <summary>
        /// Shares Order 3 with TemplateObject and ObjectType. Data contract members with equal
        /// Order are serialized alphabetically by their data member name.
        /// </summary>
        [DataMember(Order = 3, Name = "TemplateProperty")]
        [MFPropertyDef(AllowEmpty = true, Required = false)]
        [JsonConfEditor(
            HelpText = "Reference to template.",
            Label = "Template property",
            Hidden = true, 
            ShowWhen = ".parent{ ._children{ (.key == 'Type' && .value == 'FromTemplate') } && ._children{ (.key == 'TemplateType' && .value == 'ReferenceOnSource') } }")]
        public MFIdentifier TemplateProperty { get; set; }

        /// <summary>
        /// The data member name ObjectType, not the property name ObjType, is the key that the
        /// Class filter path looks up. The member is hidden whenever Type is anything other than
        /// Manual.
        /// </summary>
        [DataMember(Order = 3, Name = "ObjectType")]
        [MFObjType(AllowEmpty = true, Required = false)]
        [JsonConfEditor(HelpText = "Type of created object.", Label = "Object type", Hidden = false, HideWhen = ".parent._children{.key == 'Type' && .value != 'Manual' }")]
        public MFIdentifier ObjType { get; set; }

        /// <summary>
        /// The class list is filtered to the object type selected in the sibling ObjectType member.
        /// The property is hidden when Type is FromTemplate and also whenever Type is not Manual.
        /// </summary>
        [DataMember(Order = 4, Name = "ObjectClass")]
        [MFSubstructureReference(FilterReferencePath = ".parent._children{.key == 'ObjectType' }", HideWhen = ".parent._children{.key == 'Type' && .value == 'FromTemplate'}")]
        [MFClass(AllowEmpty = true, Required = false)]
        [JsonConfEditor(HelpText = "Class of created object.", Label = "Object class", Hidden = false, HideWhen = ".parent._children{.key == 'Type' && .value != 'Manual' }")]
        public MFIdentifier Class { get; set; }

        /// <summary>
        /// True both in the initializer and in the editor default. Only template files whose name
        /// equals the template's title are renamed to the new object's title.
        /// </summary>
        [DataMember(Order = 5, Name = "RenameFiles")]
        [JsonConfEditor(
            IsRequired = false, 
            Label = "Rename template files", 
            DefaultValue = true,
            HelpText = "Rename those template files whose name is equal to template's title to new object's title.",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'Type' && .value == 'FromTemplate' }")]
        public bool RenameFiles { get; set; } = true;

        /// <summary>
        /// Starts as an empty list, so a NewObject without setters iterates nothing instead of
        /// meeting null.
        /// </summary>
        [DataMember(Order = 10, Name = "Properties")]
        [JsonConfEditor(ChildName = "PropertyValue", Label = "Properties", HelpText = "Properties that will be set on created object.")]
        public List<PropertySetterWithValueFrom> Properties { get; set; } = new List<PropertySetterWithValueFrom>();

        /// <summary>
        /// The three reference members have no initializer, so each stays null unless it is
        /// configured.
        /// </summary>
        [DataMember(Order = 13, Name = "SourceReferenceOnNewObject")]
        [JsonConfEditor(Label = "Add source reference on new object", IsRequired = false, HelpText = "Add source object as property on new object.")]
        public ObjectCreatorConfig.Reference SourceObjectRefOnNew { get; set; }

        [DataMember(Order = 14, Name = "NewObjectReferenceOnSource")]
        [JsonConfEditor(Label = "Add new object reference on source", IsRequired = false, HelpText = "Add new object as property on source object.")]
        public ObjectCreatorConfig.Reference NewObjectRefOnSource { get; set; }

        [DataMember(Order = 15, Name = "NewObjectReferenceOnSearchResult")]
        [JsonConfEditor(IsRequired = false, Label = "Add new object reference on search result", HelpText = "Add new object as property on search result object.")]
        public ObjectCreatorConfig.Reference NewObjectRefOnSearchResult { get; set; }

        /// <summary>
        /// Initialized so that the iterator settings object exists even when it is missing from
        /// stored configuration.
        /// </summary>
        [DataMember(Order = 16, Name = "AdvancedSettings")]
        [JsonConfEditor(IsRequired = false, Label = "Advanced settings")]
        public AdvancedSettings AdvancedSettings { get; set; } = new AdvancedSettings();
    }

    /// <summary>
    /// A rule that creates the objects in NewObjects when its trigger fires. NameMember makes the
    /// editor label each rule by its Name value.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class CreateObjectRule : TriggerBasedRule
    {
        /// <summary>
        /// Overridden to set the editor default to ObjectCreated and to place the trigger at order
        /// 10.
        /// </summary>
        [DataMember(Order = 10, Name = "Trigger")]
        [JsonConfEditor(IsRequired = false, DefaultValue = Trigger.ObjectCreated, HelpText = "Type of event that triggers the execution of this rule.")]
        public override Trigger Trigger { get; set; }

        /// <summary>
        /// Shown only when Trigger is ObjectChanged. Left empty, it applies no property filter to
        /// the change.
        /// </summary>
        [MFPropertyDef(AllowEmpty = true)]
        [DataMember(Order = 11, Name = "MonitoredProperties")]
        [JsonConfEditor(
            IsRequired = false, 
            Hidden = true, 
            ShowWhen = ".parent._children{(.key == 'Trigger' && .value == 'ObjectChanged' )}",
            Label = "Monitored properties",
            HelpText = "Optional filter by properties on source object whose change triggers rule execution.")]
        public override List<MFIdentifier> MonitoredProperties { get; set; }

        /// <summary>
        /// Required in the editor but not initialized, so it is null until configuration supplies
        /// it.
        /// </summary>
        [DataMember(Order = 100, Name = "NewObjects")]
        [JsonConfEditor(
            IsRequired = true, 
            ChildName = "New object", 
            Label="New objects",
            HelpText = "Objects that will be created.")]
        public IEnumerable<NewObject> NewObjects { get; set; }

        /// <summary>
        /// Shown only when the sibling ConfigurationMode member is Advanced. Otherwise the editor
        /// default, Continue, applies.
        /// </summary>
        [DataMember(Order = 101, Name = "ErrorHandlingBehaviour")]
        [JsonConfEditor(
            IsRequired = false, 
            DefaultValue = ErrorHandlingBehaviour.Continue,
            Label = "Error handling behaviour",
            HelpText = "Defines how errors are handled: \n- Continue: log errors and continue execution. \n- Suspend transaction: rollback all and show error message.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public ErrorHandlingBehaviour ErrorHandlingBehaviour { get; set; }

        /// <summary>
        /// Stored under the data member name ExecutionMode and exposed through the read-only
        /// ExecutionMode override below.
        /// </summary>
        [DataMember(Order = 102, Name = "ExecutionMode")]
        [JsonConfEditor(
            IsRequired = false, 
            DefaultValue = ExecutionMode.EventHandler,
            Label = "Execution mode",
            HelpText = "Defines when rule is executed: \n- EventHandler: during object check in. \n- Background: in background, after object has been checked in.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public ExecutionMode ExecutionModeConfig { get; set; }

        /// <summary>
        /// A getter-only override cannot be deserialized into. It therefore mirrors
        /// ExecutionModeConfig, which carries the stored value.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode => ExecutionModeConfig;
    }

}
