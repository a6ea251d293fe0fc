/*
 * Describes the validation rules as editable, serialized configuration. ObjectValidationRule is a
 * trigger-based rule that holds property validation rules, and MatchType decides whether all of
 * them or any one must be satisfied. ObjectValidationRuleGroup collects these rules into groups.
 * Each PropertyValidationRule says where its value comes from (the trigger source or a vault
 * search), which referenced object to follow, and the condition the property must meet. The only
 * logic is FetchObjectToValidatePropertyOn, which resolves the object to check from the trigger
 * source through the optional Object expression. Execution mode and error handling are fixed in
 * code and are never stored.
 */
using MFiles.VAF.Configuration;

using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Modules.Validator.Exceptions;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using System.Collections;

namespace Fenleno.ExtensionKit.Modules.Validator.Config
{
  [DataContract]
  [JsonConfEditor(NameMember = "Name")]
  public class ObjectValidationRule : TriggerBasedRule
  {
        /// <summary>
        /// The initial value must equal one of the option values listed in the Trigger editor, here
        /// "ObjectChanged", so the dropdown starts on a valid selection.
        /// </summary>
        private string _triggerDropdown = "ObjectChanged";
    
        [DataMember(Order = 10, Name = "Trigger")]
        [JsonConfEditor(IsRequired = false, DefaultValue = "ObjectChanged", Label = "Trigger type", HelpText = "Type of event that triggers the execution of this rule.", TypeEditor = "options", Options = "{selectOptions:[ { label:\"Object created\", value:\"ObjectCreated\" },{ label:\"Object changed\", value:\"ObjectChanged\" },{ label:\"Object metadata changed\", value:\"ObjectMetadataChanged\" },{ label:\"Object changed state\", value:\"ObjectChangedState\" },{ label:\"Object entered state\", value:\"ObjectEnteredState\" },{ label:\"Object left state\", value:\"ObjectLeftState\" },{ label:\"Object deleted\", value:\"ObjectDeleted\" },{ label:\"On comment\", value:\"OnComment\" },{ label:\"Orchestrated\", value:\"Orchestrated\" } ]}")]
        public override string TriggerDropdown { get => _triggerDropdown; set => _triggerDropdown = value; }
        /// <summary>
        /// Storage stays in the base rule; the override only adds serialization order and editor
        /// metadata for the monitored-property filter.
        /// </summary>
        [DataMember(Order = 11, Name = "EventMonitoredProperties")]
        [JsonConfEditor(IsRequired = false, Hidden = false, HideWhen = ".parent._children{ .key == 'EventTrigger' && (.value != 'ObjectChanged' && .value != 'ObjectMetadataChanged') }", Label = "Monitored properties", ChildName = "Monitored property condition", HelpText="Optional filter by properties on source object whose change triggers rule execution.")]
        public override List<MonitoredPropertyCondition> MonitoredProperties
        {
            get => base.MonitoredProperties;
            set => base.MonitoredProperties = value;
        }
        
        private TriggerSourceObj _triggerObjConfig;

        /// <summary>
        /// Hiding affects only the editor; the data member is still written and read with whatever
        /// value the field holds.
        /// </summary>
        [DataMember(Order = 13, Name = "Source")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger source", HelpText = "These filters define source object whose change will trigger rule execution.", HideWhen = ".parent._children{(.key == 'Trigger' && (.value == 'Orchestrated' || .value == 'ObjectLeftState' ) )}")]
        public override TriggerSourceObj TriggerObjConfig
        {
            get => _triggerObjConfig;
            set => _triggerObjConfig = value;
        }
        /// <summary>
        /// All is the first enum member (value 0), so an unset field already equals the editor's
        /// declared default.
        /// </summary>
        private PropertyValidationRulesMatchType _matchType;

        [DataMember(Order = 14, Name = "MustSatisfy")]
        [JsonConfEditor(IsRequired = false, DefaultValue = PropertyValidationRulesMatchType.All, Label = "Must satisfy rules", HelpText = "Whether all rules, or any must be satisfied.")]
        public PropertyValidationRulesMatchType MatchType
        {
            get => _matchType;
            set => _matchType = value;
        }

        /// <summary>
        /// Starts as an empty list, so a newly built rule can be enumerated without a null check.
        /// </summary>
        private List<PropertyValidationRule> _propertyValidationRules = new List<PropertyValidationRule>();

        [DataMember(Order = 100, Name = "PropertyValidationRules")]
        [JsonConfEditor(ChildName = "Property validation rule", Label = "Property validation rules", HelpText = "Property validation rules")]
        public List<PropertyValidationRule> PropertyValidationRules
        {
            get => _propertyValidationRules;
            set => _propertyValidationRules = value;
        }
        
        /// <summary>
        /// Defaults to false and is hidden in the editor, so it stays off unless set in the stored
        /// configuration.
        /// </summary>
        private bool _updateMetadataInFiles = false;

        [DataMember(Order = 101, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(IsRequired = false, Label = "Update metadata in file",
          HelpText = "Update metadata in file.", Hidden = true, DefaultValue = false)]
        public override bool UpdateMetadataInFiles
        {
            get => _updateMetadataInFiles;
            set => _updateMetadataInFiles = value;
        }
        /// <summary>
        /// Computed and excluded from serialization, so stored configuration cannot change it;
        /// validation always runs as an event handler.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode => ExecutionMode.EventHandler;
        /// <summary>
        /// Both rule-level and property-level errors use Stop, and neither value is stored.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour => ErrorHandlingBehaviour.Stop;
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour => ErrorHandlingBehaviour.Stop;
    }
    /// <summary>
    /// Adds no members; the typed base group fixes the rule type to ObjectValidationRule, and
    /// DataContract gives the group its own serialization contract.
    /// </summary>
    [DataContract]
    public class ObjectValidationRuleGroup : RuleGroup<ObjectValidationRule>
    {
    }
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class PropertyValidationRule : Rule
    {
        /// <summary>
        /// Backs the required Name, which the editor also uses through NameMember to label each
        /// entry.
        /// </summary>
        private string _name;

        [DataMember(Order = 0, Name = "Name")]
        [TextEditor(IsRequired = true, HelpText = "Unique rule name.")]
        public override string Name
        {
            get => _name;
            set => _name = value;
        }
        private ValueFromExt _valueFrom;

        [DataMember(Order = 10, Name = "ValueFrom")]
        [JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = ValueFromExt.Source, HelpText = "Whether to get property to validate from trigger source, from vault search result in ths rule, or from explicitly specified vault search.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ConfigurationMode' && .value == 'Advanced' } }")]
        public ValueFromExt ValueFrom
        {
            get => _valueFrom;
            set => _valueFrom = value;
        }
        /// <summary>
        /// Unlike the dynamic filters, this field has no initializer and can be null. Per its help
        /// text, separate filters are combined with OR and the conditions inside one filter with
        /// AND.
        /// </summary>
        private IEnumerable<Filter> _staticVaultSearchFilters;

        [DataMember(Order = 11, Name = "VaultSearchFilters")]
        [JsonConfEditor(IsRequired = false, ChildName = "Static search filter", Label = "Static search filters for Value from", HelpText = "Static vault search filters. \nMultiple search filters are combined with OR operator (at least one must be satisfied). \nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueFrom' && .value == 'Specify' } && ._children{ .key == 'ConfigurationMode' && .value == 'Advanced' }}" )]
        public IEnumerable<Filter> StaticVaultSearchFilters
        {
            get => _staticVaultSearchFilters;
            set => _staticVaultSearchFilters = value;
        }
        /// <summary>
        /// Starts as an empty list. The expressions in these conditions are resolved against the
        /// trigger source before the search runs.
        /// </summary>
        private IEnumerable<PropertyCondition> _dynamicVaultSearchFilters = new List<PropertyCondition>();

        [DataMember(Order = 12, Name = "DynamicVaultSearchFilters")]
        [JsonConfEditor(IsRequired = false, DefaultValue = null, ChildName = "Dynamic search filter", Label = "Dynamic search filters for Value from", HelpText = "Dynamic vault search filters. Dynamic expressions in these filters will be resolved from trigger source. \nMultiple search filters are combined with OR operator (at least one must be satisfied). \nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueFrom' && .value == 'Specify' } && ._children{ .key == 'ConfigurationMode' && .value == 'Advanced' }}" )]
        public IEnumerable<PropertyCondition> DynamicVaultSearchFilters
        {
            get => _dynamicVaultSearchFilters;
            set => _dynamicVaultSearchFilters = value;
        }
        /// <summary>
        /// Shown only when ValueFrom is Specify, meaning the results come from the explicitly
        /// configured search.
        /// </summary>
        private VaultSearchSort _specifySearchSort;

        [DataMember(Order = 13, Name = "SpecifySearchSort")]
        [JsonConfEditor(IsRequired = false, Label = "Search results sort", HelpText = "Sort search results.", Hidden = true, ShowWhen = ".parent{  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}")]
        public VaultSearchSort SpecifySearchSort
        {
            get => _specifySearchSort;
            set => _specifySearchSort = value;
        }
        private bool _excludeSourceFromVaultSearchResults;

        /// <summary>
        /// Shares Order 14 with Object. With equal order, data contract members are sorted
        /// alphabetically, so this member comes before Object.
        /// </summary>
        [DataMember(Order = 14, Name = "ExcludeSourceFromVaultSearchResults")]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Exclude source from search results", HelpText = "Whether to exclude source object from vault search results.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueFrom' && .value == 'Specify' } && ._children{ .key == 'ConfigurationMode' && .value == 'Advanced' }}")]
        public bool ExcludeSourceFromVaultSearchResults
        {
            get => _excludeSourceFromVaultSearchResults;
            set => _excludeSourceFromVaultSearchResults = value;
        }
        /// <summary>
        /// Holds the property expression that FetchObjectToValidatePropertyOn follows from the
        /// source; empty or whitespace means the source itself is validated.
        /// </summary>
        private string _object;

        [DataMember(Order = 14, Name = "Object")]
        [JsonConfEditor(TypeEditor = "placeholderText", IsRequired = false, Label = "Referenced object",
          HelpText = "Use when property to validate is not located directly on selected source, but on some referenced object. Enter property expression pointing from trigger source/vault search to some other object that has property to validate.",
          Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public string Object
        {
            get => _object;
            set => _object = value;
        }

        /// <summary>
        /// Required in the editor, because it names the property and the condition that the
        /// resolved object must satisfy.
        /// </summary>
        private PropertyConditionExt _propertyCondition;

        [DataMember(Order = 15, Name = "PropertyCondition")]
        [JsonConfEditor(IsRequired = true, Label = "Property condition", HelpText = "Property and the condition it must satisfy.")]
        public PropertyConditionExt PropertyCondition
        {
            get => _propertyCondition;
            set => _propertyCondition = value;
        }

        /// <summary>
        /// Optional text for this property rule; it is shown only in Advanced configuration mode.
        /// </summary>
        private string _customErrorMessage;

        [DataMember(Order = 16, Name = "CustomErrorMessage")]
        [JsonConfEditor(TypeEditor = "placeholderText", IsRequired = false, Label = "Custom error message",
HelpText = "Optional custom error message.",
          Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public string CustomErrorMessage
        {
            get => _customErrorMessage;
            set => _customErrorMessage = value;
        }

        private bool _businessCritical;

        /// <summary>
        /// Virtual, so derived rule types can override how this flag is read or stored.
        /// </summary>
        [DataMember(Order = 10000, Name = "BusinessCritical")]
        [JsonConfEditor(DefaultValue = false, Label = "Business critical", HelpText = "If set to true, rule will be logged in SEQ.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual bool BusinessCritical
        {
            get => _businessCritical;
            set => _businessCritical = value;
        }

        /// <summary>
        /// Resolves the object whose property is validated. A null source throws. When Object is
        /// empty or whitespace, the source is returned unchanged. Otherwise the source's reference
        /// tree is expanded with that expression and the first object is returned. If the expansion
        /// yields null or no objects, the result is null. Example: with Object unset the source
        /// comes back; with an expression that reaches three objects, only the first is returned.
        /// Callers must handle a null result.
        /// </summary>
        public MFiles.VAF.Common.ObjVerEx FetchObjectToValidatePropertyOn(MFiles.VAF.Common.ObjVerEx source)
        {
            // A missing source is treated as an error rather than returned as null, so null from
            // this method only means the reference could not be resolved.
            if (source == null)
                throw new Exception("Unable to fetch object for validation.");
            if (string.IsNullOrWhiteSpace(this.Object))
                return source;
            var referenceTree = source.ExpandReferenceTree(this.Object, true);
            // A null tree and an empty tree both end as null, the first here and the second
            // through FirstOrDefault.
            if (referenceTree == null)
                return null;
            return referenceTree.FirstOrDefault();
        }
    }
    //Match Type
    public enum PropertyValidationRulesMatchType
    {
        /// <summary>
        /// First member, value 0: every property rule must pass. With Any, one passing rule is
        /// enough.
        /// </summary>
        All,
        Any
    }
}
