/*
 * Defines the stored configuration of the Document AI module, along with an option provider that
 * lists a service's classifier models for the admin editor. The root Configuration holds rule
 * groups of DocumentAiRule. Each rule names an AI service and keeps one action list per service,
 * and DocumentAiActions returns the list that matches that name. Each action maps model results to
 * properties, new objects and files through AiSuggestedProperty, AiSuggestedNewObject and
 * AiSuggestedFile. DataMember names and orders fix the stored shape. The ShowWhen and HideWhen
 * expressions test sibling keys by those stored names to decide which fields the editor displays.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.JsonEditor;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.DocumentAi;
using Fenleno.DocumentAi.Models;
using Fenleno.ExtensionKit.Common.Config.Azure;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Rules.RuleGroup;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Ocr;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure;
using Fenleno.ExtensionKit.Modules.DocumentAi.Config.MicrosoftFoundry;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config;

#region value options provider
/// <summary>
/// Supplies editor options that list the classifier models registered for one Document AI service.
/// Each option uses the model's ModelId as both its label and its value, so the saved configuration
/// holds that id.
/// </summary>
public class
    DocumentAiServiceClassifiers : IStableValueOptionsProvider
{
    /// <summary>
    /// Key into DocumentAiModule.Services. It is fixed at construction, so one provider instance
    /// always serves exactly one service.
    /// </summary>
    private readonly string _serviceName;
    public DocumentAiServiceClassifiers(string serviceName)
    {
        _serviceName = serviceName;
    }

#nullable enable
    /// <summary>
    /// This is an iterator, so the lookups run only when the caller enumerates the result, not when
    /// GetOptions is called. Services present in DocumentAiModule.Services at enumeration time are
    /// the ones seen.
    /// </summary>
    public IEnumerable<ValueOption>? GetOptions(IConfigurationRequestContext context)
    {
        // Unknown service name ends the sequence with no options, so the editor shows an empty
        // list instead of failing. Services are looked up by the name given to the constructor.
        // A service without a Classify entry ends the sequence the same way.
        if (!DocumentAiModule.Services.TryGetValue(_serviceName,out AiService? service) ||
            !service.Models.TryGetValue(AiActionType.Classify, out var modelsList))
            yield break;
        // Null entries in the Classify list are skipped. Duplicate model ids are not filtered, so
        // a model listed twice yields two identical options.
        foreach (var model in modelsList.Where(model => model is not null))
        {
            yield return new ValueOption()
            {
                Label = model.ModelId,
                Value = model.ModelId
            };
        }
    }
#nullable disable
}
#endregion

#region Suggested property
/// <summary>
/// Maps one model result, or a static setter when SetFromModel is false, onto an M-Files property;
/// the editor names each entry by PropertyName. Most fields start hidden and appear only through
/// ShowWhen expressions that test sibling keys such as SetFromModel, ResultType, ResultKind and
/// MapObjectLookupBy. Renaming a stored member therefore changes which fields the editor shows.
/// </summary>
[JsonConfEditor(NameMember = nameof(PropertyName))]
[DataContract]
public class AiSuggestedProperty : LookupResultTypeBase
{
    #region input term
    /// <summary>
    /// Not stored; it simply mirrors SetFromModel. An entry filled from the model response reports
    /// true, and a static entry reports false.
    /// </summary>
    [IgnoreDataMember]
    public virtual bool IsInputTerm
    {
        get => SetFromModel;
    }
    #endregion

    /// <summary>
    /// Defaults to true. When it is false, PropertyName, ResultType, OverwriteExistingValue and
    /// Property are hidden, and StaticProperty is shown instead.
    /// </summary>
    [DataMember(Order = 0, Name = nameof(SetFromModel))]
    [JsonConfEditor(Label = "Set property from response", HelpText = "Choose whether to set the property from the model response or as a static property from existing objects in the vault.", IsRequired = false, DefaultValue = true)]
    public virtual bool SetFromModel { get; set; } = true;

    [DataMember(Order = 1, Name = nameof(PropertyName))]
    [TextEditor(IsRequired = false, Label = "Property name", HideWhen = ".parent._children{ .key == 'SetFromModel' && .value == false }", HelpText = "Unique property name.")]
    public virtual string? PropertyName { get; set; }

    /// <summary>
    /// Initialized to a new setter, so a freshly created entry never holds null here even when the
    /// static mode is not used.
    /// </summary>
    [DataMember(Order = 3, Name = nameof(StaticProperty))]
    [JsonConfEditor(Label = "Static property", HelpText = @"Properties that are not extracted from AI model response. 
Can be either static or dynamic, referencing properties from source.", ShowWhen = ".parent._children{ .key == 'SetFromModel' && .value == false }", Hidden = true)]
    public PropertySetterWithUpdateBehavior StaticProperty { get; set; } = new();

    /// <summary>
    /// Shown only when the sibling ResultKind is Date or Number and SetFromModel is not false.
    /// ResultFormat below uses the same test but accepts Date alone.
    /// </summary>
    [DataMember(Order = 4, Name = nameof(ResultCulture))]
    [JsonConfEditor(Label = "Result culture", HelpText = "Result culture", IsRequired = false, Hidden = true, ShowWhen = ".parent{._children{.key == 'ResultKind' && (.value == 'Date' || .value == 'Number') } && ._children{ .key == 'SetFromModel' && .value != false }}")]
    public virtual string? ResultCulture { get; set; }

    [DataMember(Order = 5, Name = nameof(ResultFormat))]
    [JsonConfEditor(Label = "Result format", HelpText = "Result format", IsRequired = false, Hidden = true, ShowWhen = ".parent{._children{.key == 'ResultKind' && .value == 'Date' } && ._children{ .key == 'SetFromModel' && .value != false }}")]
    public virtual string? ResultFormat { get; set; }

    /// <summary>
    /// Defaults to SimpleValue. Choosing ObjectLookup reveals ResultObjectType, ResultObjectClass
    /// and, depending on MapObjectLookupBy, ResultObjectProperty.
    /// </summary>
    [DataMember(Order = 6, Name = nameof(ResultType))]
    [JsonConfEditor(Label = "Result M-Files property type", HelpText = "Specify what the result represents: simple value, object lookup or value list lookup.", Hidden = false, HideWhen = ".parent._children{ .key == 'SetFromModel' && .value == false }", DefaultValue = MFilesPropertyType.SimpleValue, IsRequired = false)]
    public MFilesPropertyType ResultType { get; set; } = MFilesPropertyType.SimpleValue;

    [DataMember(Order = 14, Name = nameof(ResultObjectType))]
    [JsonConfEditor(Label = "Result M-Files object type", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'SetFromModel' && (.value != false || !.value ) } && ._children{ .key == 'ResultType' && .value == 'ObjectLookup' } }", HelpText = "Type of objects contained in property we are setting.", IsRequired = false)]
    [MFObjType(AllowEmpty = true, Required = false)]
    public MFIdentifier? ResultObjectType { get; set; }

    /// <summary>
    /// The class picker is filtered through FilterReferencePath by the sibling ResultObjectType, so
    /// the classes offered depend on the object type chosen first.
    /// </summary>
    [DataMember(Order = 15, Name = nameof(ResultObjectClass))]
    [MFSubstructureReference(FilterReferencePath = ".parent._children{.key == 'ResultObjectType' }", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'SetFromModel' && (.value != false || !.value ) } && ._children{ .key == 'ResultType' && .value == 'ObjectLookup' } }", Label = "Result M-Files object class", HelpText = "Class of objects contained in property we are setting.")]
    [JsonConfEditor(IsRequired = false)]
    [MFClass(AllowEmpty = true, Required = false)]
    public virtual MFIdentifier? ResultObjectClass { get; set; }

    /// <summary>
    /// Shown only for object lookups mapped by ObjectProperty. It defaults to an empty identifier
    /// rather than null.
    /// </summary>
    [DataMember(Order = 16, Name = nameof(ResultObjectProperty))]
    [JsonConfEditor(Label = "Result M-Files object property", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'SetFromModel' && (.value != false || !.value ) } && ._children{ .key == 'ResultType' && .value == 'ObjectLookup' } && ._children{ .key == 'MapObjectLookupBy' && .value == 'ObjectProperty' }}", HelpText = "Object property we are mapping by, found on result object configured above.")]
    [MFPropertyDef(AllowEmpty = true, Required = false)]
    public MFIdentifier? ResultObjectProperty { get; set; } = new();

    /// <summary>
    /// Appears only when PropertyName matches '__LIST__' or '__DICT__' under the editor's *==
    /// operator. Per its help text, Concatenate with the default separator turns the elements "A"
    /// and "B" into "A;B", while TakeFirst keeps "A".
    /// </summary>
    [DataMember(Order = 17, Name = nameof(ArrayToTextBehavior))]
    [JsonConfEditor(Label = "Array to text behavior", HelpText = "Controls how an array result is mapped to a single-value M-Files property. 'TakeFirst' uses only the first element. \n'Concatenate' joins all elements into one string separated by the configured separator.", DefaultValue = ArrayToTextBehavior.TakeFirst, IsRequired = false, ShowWhen = ".parent{ ._children{ .key == 'SetFromModel' && (.value == true || !.value ) } && ._children{ .key == 'PropertyName' && (.value *== '__LIST__' || .value *== '__DICT__') }}", Hidden = true)]
    public virtual ArrayToTextBehavior ArrayToTextBehavior { get; set; } = ArrayToTextBehavior.TakeFirst;

    /// <summary>
    /// Defaults to a semicolon. The editor shows it only while ArrayToTextBehavior is Concatenate.
    /// </summary>
    [DataMember(Order = 18, Name = nameof(ItemsSeparator))]
    [JsonConfEditor(Label = "Items separator", DefaultValue= ";", ShowWhen = ".parent{._children{.key == 'ArrayToTextBehavior' && .value == 'Concatenate' } && ._children{ .key == 'SetFromModel' && (.value == true || !.value ) }}", IsRequired = false,Hidden = true)]
    public virtual string? ItemsSeparator { get; set; } = ";";

    /// <summary>
    /// Defaults to true and is shown only for object lookups mapped by ObjectProperty, the same
    /// case that reveals ResultObjectProperty.
    /// </summary>
    [DataMember(Order = 19, Name = nameof(TryToMapEmptyValue))]
    [JsonConfEditor(Label = "Try to map empty value", HelpText = "If object lookup we are mapping by produces empty or non-existing value in vault, whether to try to map this (search for result objects containing an empty lookup property).", DefaultValue = true, Hidden = true, ShowWhen = ".parent{ ._children{.key == 'ResultType' && .value == 'ObjectLookup' } && ._children{.key == 'MapObjectLookupBy' && .value == 'ObjectProperty' } }")]
    [MFPropertyDef(AllowEmpty = true, Required = false)]
    public bool TryToMapEmptyValue { get; set; } = true;

    /// <summary>
    /// Defaults to false. It is offered for object lookups, and for value-list lookups when
    /// MapValueListLookupBy is ValueListItemName or absent, unless SetFromModel is false.
    /// </summary>
    [DataMember(Order = 20, Name = nameof(CreateIfNotExists))]
    [JsonConfEditor(Label = "Create if doesn't exist", HelpText = "If property is lookup based, control whether specified object or value list item will be created if they don't exist in vault. For value lists, make sure that 'Allow users to add new values to this list' checkbox is enabled. Only objects without any required properties can be created this way, because only name and class properties will be set upon creation.", Hidden = true, ShowWhen = ".parent{ (.parent._children{ .key == 'SetFromModel' && .value != false } || !.parent._children{ .key == 'SetFromModel' }) && (._children{ .key == 'ResultType' && .value == 'ObjectLookup' } || (._children{ .key == 'ResultType' && .value == 'ValueListLookup' } && (._children{ .key == 'MapValueListLookupBy' && .value == 'ValueListItemName' } || !.parent._children{ .key == 'MapValueListLookupBy' })))}", IsRequired = false, DefaultValue = false)]
    public bool CreateIfNotExists { get; set; }

    /// <summary>
    /// Defaults to true. It is shown for object and value-list lookups only while CreateIfNotExists
    /// is off.
    /// </summary>
    [DataMember(Order = 21, Name = nameof(ThrowIfAnyItemNotFound))]
    [JsonConfEditor(Label = "Throw if all items don't exist", HelpText = "If target property is lookup based, this setting controls whether all existing items will be added or not. \n if at least one item doesn't exist in the target vault and this is set to true, then no item will be added to the lookup property.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'SetFromModel' && (.value == true || !.value) } && ._children{ .key == 'ResultType' && (.value == 'ObjectLookup' || .value == 'ValueListLookup') } && ._children{ .key == 'CreateIfNotExists' && (.value == false || !.value) } }", IsRequired = false, DefaultValue = true)]
    public bool ThrowIfAnyItemNotFound { get; set; } = true;

    /// <summary>
    /// ParentProperty and OwnerProperty share one ShowWhen expression, which reveals them only for
    /// value-list lookups mapped by item name.
    /// </summary>
    [MFPropertyDef(AllowEmpty = true)]
    [DataMember(Order = 22, Name = nameof(ParentProperty))]
    [JsonConfEditor(Label = "Parent property", Hidden = true, ShowWhen = ".parent{ (.parent._children{ .key == 'SetFromModel' && .value != false } || !.parent._children{ .key == 'SetFromModel' }) && ._children{ .key == 'ResultType' && .value == 'ValueListLookup' } && (._children{ .key == 'MapValueListLookupBy' && .value == 'ValueListItemName' } || !.parent._children{ .key == 'MapValueListLookupBy' })}", IsRequired = false)]
    public MFIdentifier? ParentProperty { get; set; }

    [MFPropertyDef(AllowEmpty = true)]
    [DataMember(Order = 23, Name = nameof(OwnerProperty))]
    [JsonConfEditor(Label = "Owner property", Hidden = true, ShowWhen = ".parent{ (.parent._children{ .key == 'SetFromModel' && .value != false } || !.parent._children{ .key == 'SetFromModel' }) && ._children{ .key == 'ResultType' && .value == 'ValueListLookup' } && (._children{ .key == 'MapValueListLookupBy' && .value == 'ValueListItemName' } || !.parent._children{ .key == 'MapValueListLookupBy' })}", IsRequired = false)]
    public MFIdentifier? OwnerProperty { get; set; }

    /// <summary>
    /// Limited by the editor to 1–90 seconds with 60 as the default. It is shown only when
    /// ResultType is ObjectLookup.
    /// </summary>
    [DataMember(Order = 24, Name = nameof(SearchTimeout))]
    [JsonConfIntegerEditor(Label = "Search timeout (sec)",HelpText = "Search timeout in seconds.", Hidden = true, ShowWhen = ".parent{ (.parent._children{ .key == 'SetFromModel' && .value != false } || !.parent._children{ .key == 'SetFromModel' }) && ._children{ .key == 'ResultType' && .value == 'ObjectLookup' }}", DefaultValue = 60, Min = 1, Max = 90, IsRequired = false)]
    public int SearchTimeout { get; set; } = 60;
    
    /// <summary>
    /// Defaults to true. It is hidden for static entries, where SetFromModel is false.
    /// </summary>
    [DataMember(Order = 29, Name = nameof(OverwriteExistingValue))]
    [JsonConfEditor(Label = "Allow to overwrite existing value", HelpText = @"Defines whether rule is allowed to overwrite an existing property value on the object.
If enabled, rule will update the property value even when a value already exists.
If disabled, rule will not modify the property when it already contains a value.", HideWhen = ".parent._children{ .key == 'SetFromModel' && .value == false }", Hidden = false, DefaultValue = true, IsRequired = false)]
    public virtual bool OverwriteExistingValue { get; set; } = true;

    /// <summary>
    /// Initialized to an empty identifier, so it is not null by default. AllowEmpty lets the
    /// configuration be saved before a property is chosen.
    /// </summary>
    [DataMember(Order = 30, Name = nameof(Property))]
    [JsonConfEditor(Label = "Result property", HelpText = "Property to set.", HideWhen = ".parent._children{ .key == 'SetFromModel' && .value == false }", Hidden = false)]
    [MFPropertyDef(AllowEmpty = true, Required = false)]
    public virtual MFIdentifier Property { get; set; } = new();
}
#endregion

#region Suggested property create
/// <summary>
/// Variant used in SetProperties of AiSuggestedNewObject, so the properties of a newly created
/// object are described with the same fields as AiSuggestedProperty.
/// </summary>
[JsonConfEditor(NameMember = nameof(PropertyName))]
[DataContract]
public class AiSuggestedPropertyCreate : AiSuggestedProperty
{
    /// <summary>
    /// Marked IgnoreDataMember and initialized to true, so an instance of this type starts with
    /// overwriting allowed.
    /// </summary>
    [IgnoreDataMember] 
    public override bool OverwriteExistingValue { get; set; } = true;
}
#endregion

#region suggested new object
/// <summary>
/// Describes one object to create from the model response. NameMember "Label" refers to the stored
/// name of Name. With cardinality Single the editor offers SetProperties and SetFiles; with Array
/// it hides them and offers SetArrayPropertyKey.
/// </summary>
[JsonConfEditor(NameMember = "Label")]
[DataContract]
public class AiSuggestedNewObject
{
    [DataMember(Order = 0, Name = "Label")]
    [TextEditor(IsRequired = false, HelpText = "A unique name for this create-object action, used to identify it in logs and the configuration UI.")]
    public string? Name { get; set; }

    /// <summary>
    /// Stored as "NewObjectCardinality", which is the key that the HideWhen and ShowWhen
    /// expressions of the later members test.
    /// </summary>
    [DataMember(Order = 1, Name = "NewObjectCardinality")]
    [JsonConfEditor(Label = "Object cardinality", HelpText = "Controls how many objects are created. \n'Single' creates exactly one object and maps scalar query field values to its properties. \n'Array' creates one object per item in an array field extracted by the model — use this when the document contains a repeating list (e.g. invoice line items).", DefaultValue = ResultCardinality.Single, IsRequired = false)]
    public ResultCardinality ObjectCardinality { get; set; }

    /// <summary>
    /// An object type is required (AllowEmpty false), whereas ObjectClass below may be left empty.
    /// </summary>
    [DataMember(Order = 2, Name = "NewObjectType")]
    [JsonConfEditor(Label = "Object type", HelpText = "The M-Files object type of the newly created object (e.g. Document, Customer).")]
    [MFObjType(AllowEmpty = false)]
    public MFIdentifier ObjectType { get; set; }

    [DataMember(Order = 3, Name = "NewObjectClass")]
    [JsonConfEditor(Label = "Object class", HelpText = "The M-Files class assigned to the newly created object. Leave empty to use the default class for the selected object type.")]
    [MFClass(AllowEmpty = true)]
    public MFIdentifier? ObjectClass { get; set; }

    [DataMember(Order = 4, Name = "NewObjectSetProperties")]
    [JsonConfEditor(Label = "Set properties on new object", IsRequired = false, Hidden = false, HideWhen = ".parent{._children{ .key == 'NewObjectCardinality' && .value == 'Array' }}", HelpText = "Define which model fields map to properties on the single newly created object.")]
    public virtual IEnumerable<AiSuggestedPropertyCreate>? SetProperties { get; set; }

    /// <summary>
    /// Holds the array's field name without brackets; for a response field "LineItems[]" the value
    /// is "LineItems". Each element of that array then yields one object.
    /// </summary>
    [DataMember(Order = 5, Name = "NewObjectSetArrayProperty")]
    [JsonConfEditor(Label = "Array query field", Hidden = true, ShowWhen = ".parent._children{ .key == 'NewObjectCardinality' && .value == 'Array' }", IsRequired = false, HelpText = "The query field name (without []) that holds the array of items in the model response. Each element of this array will produce one new M-Files object. For example, enter 'LineItems' if the model returns a 'LineItems[]' array.")]
    public virtual string? SetArrayPropertyKey { get; set; }

    /// <summary>
    /// Neither stored nor edited, and it has no initializer, so it stays null after loading unless
    /// code assigns it.
    /// </summary>
    [IgnoreDataMember]
    public virtual IEnumerable<AiSuggestedProperty>? SetArrayProperties { get; set; }

    [DataMember(Order = 7, Name = "NewObjectSetFiles")]
    [JsonConfEditor(Label = "Set file(s)", IsRequired = false, HelpText = "Attach files to the newly created object.", HideWhen = ".parent{._children{ .key == 'NewObjectCardinality' && .value == 'Array' }}", Hidden = false)]
    public virtual IEnumerable<AiSuggestedFile>? SetFiles { get; set; }

    /// <summary>
    /// Defaults to false. Turning it on reveals DuplicateDetectionRules.
    /// </summary>
    [DataMember(Order = 8, Name = nameof(CheckForDuplicates))]
    [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Duplicates detection", HelpText = "When enabled, the system checks whether an object with identical property values already exists before creating a new one. Configure the matching rules in 'Duplicates detection rules' below.")]
    public bool CheckForDuplicates { get; set; }

    /// <summary>
    /// Order 100 places these rules after every other stored member of the entry. The editor shows
    /// them only while CheckForDuplicates is true.
    /// </summary>
    [DataMember(Order = 100, Name = nameof(DuplicateDetectionRules))]
    [JsonConfEditor(IsRequired = false, Label = "Duplicates detection rules", HelpText = @"Sets of properties that must be unique for object of specified type.", ChildName = "Duplicates detection rule", ShowWhen = ".parent._children{.key == 'CheckForDuplicates' && .value == true }", Hidden = true)]
    public IEnumerable<DuplicateDetectionRuleExt>? DuplicateDetectionRules { get; set; }
}
#endregion

#region Config

/// <summary>
/// Root configuration: a trigger-based module config whose rule groups hold DocumentAiRule entries
/// and whose advanced part is AdvancedModuleSettings.
/// </summary>
[DataContract]
public class Configuration
    : TriggerBasedModuleConfig<DocumentAiRuleGroup, DocumentAiRule, AdvancedModuleSettings>
{
    /// <summary>
    /// Only forwards to the base property, so the module can attach its own DataMember order and
    /// editor labels while storage stays in the base class.
    /// </summary>
    [DataMember(Order = 2, Name = nameof(RuleGroups))]
    [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
    public override List<DocumentAiRuleGroup> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
}
#endregion

#region ai suggested rule
/// <summary>
/// One rule: it picks a Document AI service, keeps a separate action list for each supported
/// service, and sets error-handling and OCR options for the run.
/// </summary>
[JsonConfEditor(NameMember = nameof(Name))]
[DataContract]
public class DocumentAiRule : IntegrationsRule
{
    [DataMember(Order = 90, Name = nameof(SetPropertiesOn))]
    [JsonConfEditor(IsRequired = false, DefaultValue = ValueFrom.Source, Label = "Set properties on", HelpText = "Object to set properties on.", ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }", Hidden = true)]
    public ValueFrom SetPropertiesOn { get; set; }

    /// <summary>
    /// Stored as "DocumentAiService". The action-list ShowWhen expressions and DocumentAiActions
    /// compare it with "AzureDocumentIntelligenceService" and "MicrosoftFoundryService", so only
    /// those exact option values expose any actions.
    /// </summary>
    [DataMember(Order = 100, Name = "DocumentAiService")]
    [JsonConfEditor(IsRequired = true, TypeEditor = "options", Label = "Document AI service", HelpText = "Select the Document AI service to use. If no services are given as an option to you don't have AI services enabled in the license.")]
    [ValueOptions(typeof(DocumentAiServices))]
    public string AiService { get; set; }

    /// <summary>
    /// Both action lists use Order 190, and each is shown only for its own service. The Foundry
    /// list is stored under "MicrosoftFoundryDocumentAiActions", a name that differs from its
    /// property name.
    /// </summary>
    [DataMember(Order = 190, Name = nameof(AzureDocumentAiActions))]
    [JsonConfEditor(Label = "Azure Document AI actions", IsRequired = false, ChildName = "Azure Document AI action", ShowWhen = ".parent{._children{.key == 'DocumentAiService' && .value == 'AzureDocumentIntelligenceService' }}", Hidden = true, HelpText = "Configure Azure Document AI actions to perform.")]
    public List<AzureDocumentAiAction> AzureDocumentAiActions { get; set; }
    [DataMember(Order = 190, Name = "MicrosoftFoundryDocumentAiActions")]
    [JsonConfEditor(Label = "Microsoft Foundry AI actions", IsRequired = false, ChildName = "Microsoft Foundry AI action", ShowWhen = ".parent{._children{.key == 'DocumentAiService' && .value == 'MicrosoftFoundryService' }}", Hidden = true, HelpText = "Configure Microsoft Foundry AI actions to perform.")]
    public List<MicrosoftFoundryAiAction> MicrosoftFoundryAiActions { get; set; }

    /// <summary>
    /// Stored under the key "PropertyErrorHandlingBehaviour" even though the property carries a
    /// Config suffix. The read-only override below exposes this value to the base rule.
    /// </summary>
    [DataMember(Order = 201, Name = nameof(PropertyErrorHandlingBehaviour))]
    [JsonConfEditor(IsRequired = false, DefaultValue = ErrorHandlingBehaviour.Stop, Label = "Property error handling behaviour", HelpText = @"Defines how errors in setting properties are handled: 
- Stop: if there is error in updating one property no properties will be updated. 
- Continue: if there is error in updating one property others will be updated.")]
    public ErrorHandlingBehaviour PropertyErrorHandlingBehaviourConfig { get; set; }

    /// <summary>
    /// Starts as an empty list, so it is never null for a newly created rule.
    /// </summary>
    [DataMember(Order = 191, Name = nameof(OcrLanguages))]
    [JsonConfEditor(Label = "OCR languages", ChildName = "Language", IsRequired = false, HelpText = "Languages used by OCR when the processed document is a scanned image or a PDF without a text layer. \nAdd multiple languages if the document contains text in more than one language. \nLeave empty to use the default (English). \nNote: only applies when the document requires OCR — documents with a selectable text layer are read directly.")]
    public List<OcrLanguage> OcrLanguages { get; set; } = new();

    /// <summary>
    /// Not stored; it returns the configured value, so the base rule reads the editor's Stop or
    /// Continue choice.
    /// </summary>
    [IgnoreDataMember]
    public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour => PropertyErrorHandlingBehaviourConfig;

    /// <summary>
    /// Neither stored nor shown in the editor for this rule type.
    /// </summary>
    [IgnoreDataMember]
    [JsonConfEditor(Hidden = true)]
    public override MFIdentifier ErrorProperty { get; set; }
    /// <summary>
    /// Chooses actions by exact string: "AzureDocumentIntelligenceService" returns
    /// AzureDocumentAiActions, "MicrosoftFoundryService" returns MicrosoftFoundryAiActions, and any
    /// other value, null included, returns a new empty list. A matched list is returned as stored,
    /// so it is null if the configuration never set it.
    /// </summary>
    public IEnumerable<DocumentAiAction> DocumentAiActions =>
        AiService switch
        {
            "AzureDocumentIntelligenceService" => AzureDocumentAiActions,
            "MicrosoftFoundryService" => MicrosoftFoundryAiActions,
            _ => new List<DocumentAiAction>()
        };
}
#endregion

#region rule groups
/// <summary>
/// Closes the generic RuleGroup over DocumentAiRule so Configuration can name a concrete group
/// type; it adds no members.
/// </summary>
[DataContract]
public class DocumentAiRuleGroup : RuleGroup<DocumentAiRule>
{
}
#endregion

#region action and shared

/// <summary>
/// Common shape of one AI action. Subclasses supply the stored action type, model names,
/// instructions and result mappings, and the computed members here select among them.
/// </summary>
[DataContract]
public abstract class DocumentAiAction
{
    /// <summary>
    /// Not stored. AiActionType "Extract" returns AiExtractionModel and "Classify" returns
    /// AiClassifier. The match is case-sensitive, and any other value, null included, yields null.
    /// </summary>
    [IgnoreDataMember] 
    public string? AiModel => AiActionType switch
    {
        "Extract" => AiExtractionModel,
        "Classify" => AiClassifier,
        _ => null
    };
    /// <summary>
    /// Uses the same case-sensitive switch as AiModel, but returns the chosen instructions
    /// converted with ToRawText.
    /// </summary>
    [IgnoreDataMember] 
    public string? SystemInstructions => AiActionType switch
    {
        "Extract" => AiExtractionSystemInstructions.ToRawText(),
        "Classify" => AiClassifierSystemInstructions.ToRawText(),
        _ => null
    };

    /// <summary>
    /// The mask accepts an empty string or comma-separated numbers and ranges: "1,3-5,7" passes,
    /// while "1, 3" (space) and "3-" fail. The mask checks form only, so "5-3" also passes.
    /// </summary>
    [DataMember(Order = 20)]
    [JsonConfEditor(Label = "Pages to process", HelpText = @"Tells the AI model which pages of the document to process. 
Instead of sending the entire document to the AI model, you can limit processing to specific pages or ranges. 
Use a comma-separated list of page numbers and/or page ranges (e.g., '1,3-5,7'). Leave empty to process all pages.", RegExMask = @"^$|^(\d+(-\d+)?)(,(\d+(-\d+)?))*$", DefaultValue = "")]
    public virtual string Pages { get; set; } = "";

    /// <summary>
    /// Limited to 0–1, default 0.8, and shown only when the sibling AzureAiActionType is Classify.
    /// Per its help text, a classification with confidence 0.75 is not applied under the default.
    /// </summary>
    [DataMember(Order = 21)]
    [JsonConfFloatEditor(Label = "Confidence threshold", HelpText = "Threshold for setting class. If the confidence of the classification is below this valuethe classification will not be applied.", ShowWhen = ".parent._children{.key == 'AzureAiActionType' && .value == 'Classify' }", Min = 0, Max = 1, DefaultValue = 0.8)]
    public virtual double ClassifierConfidenceThreshold { get; set; } = 0.8;
    /// <summary>
    /// The string that AiModel and SystemInstructions switch on; subclasses provide its storage and
    /// editor attributes.
    /// </summary>
    public abstract string? AiActionType { get; set; }
    public abstract string? AiExtractionModel { get; set; }

    public abstract EkPlaceholderText? AiExtractionSystemInstructions { get; set; }
    public abstract string? AiClassifier { get; set; }

    public abstract EkPlaceholderText? AiClassifierSystemInstructions { get; set; }

    /// <summary>
    /// The remaining members are get-only and abstract, so each subclass decides which stored
    /// collections it exposes and may return null.
    /// </summary>
    public abstract IEnumerable<AiSuggestedProperty>? SetProperties { get; }

    public abstract IEnumerable<AiSuggestedNewObject>? CreateNewObject { get; }

    public abstract IEnumerable<AiSuggestedFile>? SetFiles { get; }

    public abstract IEnumerable<AiInputTerm>? InputTerms { get; }

    public abstract IEnumerable<AiClassifyExampleConfig>? AiClassifyExamples { get; }
}
#endregion

#region suggested file
/// <summary>
/// Describes one file action on an object. NameMember "Label" refers to the stored name of Name.
/// </summary>
[JsonConfEditor(NameMember = "Label")]
[DataContract]
public class AiSuggestedFile
{
    [DataMember(Order = 0, Name = "Label")]
    [TextEditor(IsRequired = false, HelpText = "Unique set file action name.")]
    public virtual string? Name { get; set; }

    /// <summary>
    /// A placeholder expression that should yield both the file name and the extension. It may be
    /// null.
    /// </summary>
    [DataMember(Order = 1, Name = nameof(Filename))]
    [JsonConfEditor(Label = "Filename expression", IsRequired = false, HelpText = @"Filename expression returning filename and file extension.
When left empty and UpdateFile is set to true, the first file on the object will be updated.")]
    public EkPlaceholderText? Filename { get; set; }

    /// <summary>
    /// Defaults to false. Per its help text, when this is true and Filename is empty, the first
    /// file on the object is updated.
    /// </summary>
    [DataMember(Order = 2, Name = nameof(UpdateFile))]
    [JsonConfEditor(Label = "Update file content", IsRequired = false, DefaultValue = false, HelpText = "Update file content if file already exists.")]
    public bool UpdateFile { get; set; }
}
#endregion
