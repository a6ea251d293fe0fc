/*
 * Defines the stored configuration for the SQL integration module. A Configuration root holds
 * SqlIntegrationRuleGroup lists, and each group holds SqlIntegrationRule items. Each rule adds SQL
 * settings, mappings from the SQL response to properties, and the object that receives them.
 * DataMember attributes fix each stored key name and order, and JsonConfEditor attributes drive
 * the editor, including ShowWhen and HideWhen expressions keyed on sibling values. Several
 * behaviours are stored in a *Config property and surfaced through a read-only override marked
 * IgnoreDataMember, so callers of the base member read the setting while only the stored copy is
 * serialized.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Sql.Config;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.SqlIntegration.Config
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<SqlIntegrationRuleGroup,
        SqlIntegrationRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// Overridden only to attach the key name, order and editor labels; storage stays in the
        /// base class, so every read and write passes straight through to base.RuleGroups.
        /// </summary>
        [DataMember(Order = 2, Name = "RuleGroups"),
         JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override List<SqlIntegrationRuleGroup> RuleGroups
        {
            get => base.RuleGroups;
            set => base.RuleGroups = value;
        }
    }

    [DataContract, JsonConfEditor(NameMember = "Name")]
    public class SqlIntegrationRule : IntegrationRule
    {
        /// <summary>
        /// Orders start at 10001, so these members come after any with lower Order values in the
        /// serialized output.
        /// </summary>
        [DataMember(Order = 10001, Name = "SqlSettings"),
         JsonConfEditor(Label = "SQL settings", IsRequired = false, HelpText = "SQL settings.")]
        public SqlSettings SqlSettings { get; set; }

        /// <summary>
        /// The stored key is SetProperties, not the property name. Renaming this or any other
        /// DataMember Name here stops existing saved configuration from mapping onto the property,
        /// and breaks ShowWhen and HideWhen expressions that match on keys such as SetPropertiesOn.
        /// </summary>
        [DataMember(Order = 10002, Name = "SetProperties"),
         JsonConfEditor(Label = "Set properties", HelpText = "Set properties from SQL response.")]
        public IEnumerable<SqlQueryResultProperty> ResultProperties { get; set; } =
            new List<SqlQueryResultProperty>();

        /// <summary>
        /// Chooses which object receives values and defaults to Source in the editor. Only when it
        /// equals Specify do the four hidden search members below become visible.
        /// </summary>
        [DataMember(Order = 10003, Name = "SetPropertiesOn"),
         JsonConfEditor(Label = "Set properties on", IsRequired = false, DefaultValue = ValueFromExt.Source,
             HelpText = "Object to set properties on.")]
        public ValueFromExt SetPropertiesOn { get; set; }

        /// <summary>
        /// Has no initializer, so it is null on a newly constructed rule until it is set.
        /// </summary>
        [DataMember(Order = 10004, Name = "StaticSpecifySearchFilters"),
         JsonConfEditor(IsRequired = false, ChildName = "Static search filter",
             Label = "Static search filters for Value from",
             HelpText =
                 "Static vault search filters. \nMultiple search filters are combined with OR operator (at least one must be satisfied). \nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).",
             Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'SetPropertiesOn' && .value == 'Specify' }}")]
        public IEnumerable<Fenleno.ExtensionKit.Common.Config.Common.Filter> StaticSpecifySearchFilters { get; set; }

        /// <summary>
        /// Unlike the static filters, this starts as an empty list, so code reading a freshly
        /// constructed rule can enumerate it without a null check.
        /// </summary>
        [DataMember(Order = 10005, Name = "DynamicSpecifySearchFilters"),
         JsonConfEditor(IsRequired = false, DefaultValue = null, ChildName = "Dynamic search filter",
             Label = "Dynamic search filters for Value from",
             HelpText =
                 "Dynamic vault search filters. Dynamic expressions in these filters will be resolved from trigger source. \nMultiple search filters are combined with OR operator (at least one must be satisfied). \nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).",
             Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'SetPropertiesOn' && .value == 'Specify' } }")]
        public IEnumerable<Fenleno.ExtensionKit.Common.Config.Common.Conditions.PropertyCondition> DynamicSpecifySearchFilters { get; set; } =
            new List<Fenleno.ExtensionKit.Common.Config.Common.Conditions.PropertyCondition>();

        [DataMember(Order = 10006, Name = "SpecifySearchSort"),
         JsonConfEditor(IsRequired = false, Label = "Search results sort", HelpText = "Sort search results.",
             Hidden = true,
             ShowWhen = ".parent{  ._children{ .key == 'SetPropertiesOn' && .value == 'Specify' }}")]
        public VaultSearchSort SpecifySearchSort { get; set; }

        /// <summary>
        /// The stored key, ExcludeSourceFromSpecifySearchResults, differs from the property name,
        /// so saved configuration and ShowWhen-style expressions must use the key.
        /// </summary>
        [DataMember(Order = 10007, Name = "ExcludeSourceFromSpecifySearchResults"),
         JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Exclude source from search results",
             HelpText = "Whether to exclude source object from vault search results.", Hidden = true,
             ShowWhen = ".parent{ ._children{ .key == 'SetPropertiesOn' && .value == 'Specify' } }")]
        public bool ExcludeSourceFromVaultSearchResults { get; set; }

        /// <summary>
        /// The opposite pattern to the Specify members: visible by default, and removed only when
        /// the parent's Trigger key is RunOnce or Scheduled.
        /// </summary>
        [DataMember(Order = 10008, Name = "Properties"),
         JsonConfEditor(ChildName = "Property setter", Label = "Properties", Hidden = false,
             HideWhen = ".parent._children{ .key == 'Trigger' && ( .value == 'RunOnce' || .value == 'Scheduled' ) }",
             HelpText =
                 "Properties that are not related to a SQL response. \nProperties will be set on source, vault search or specify search objects - based on a 'Set properties on' configuration. \nCan be either static or dynamic, referencing properties from source.")]
        public List<Fenleno.ExtensionKit.Common.Config.Common.PropertySetters.PropertySetterWithUpdateBehavior> Properties { get; set; } =
            new List<Fenleno.ExtensionKit.Common.Config.Common.PropertySetters.PropertySetterWithUpdateBehavior>();

        /// <summary>
        /// Shown only when both conditions hold on the parent. ConfigurationMode must be Advanced,
        /// and the ErrorHandlingBehaviour key, stored by ErrorHandlingBehaviourConfig below, must
        /// be Continue. For example, Advanced with Stop keeps this member hidden.
        /// </summary>
        [DataMember(Order = 10009, Name = "PropertyErrorHandlingBehaviour"),
         JsonConfEditor(Label = "Property error handling behaviour", IsRequired = false,
             DefaultValue = ErrorHandlingBehaviour.Stop, HelpText =
                 "Defines how errors in setting properties are handled: \n- Stop: if there is error in updating one property no properties will be updated. \n- Continue: if there is error in updating one property others will be updated.",
             ShowWhen =
                 ".parent{._children{.key == 'ConfigurationMode' && .value == 'Advanced' } && ._children{.key == 'ErrorHandlingBehaviour' && .value == 'Continue' }}")]
        public ErrorHandlingBehaviour PropertyErrorHandlingBehaviourConfig { get; set; }

        /// <summary>
        /// IgnoreDataMember keeps this override out of serialization, so the value is written once,
        /// under the PropertyErrorHandlingBehaviour key.
        /// </summary>
        [IgnoreDataMember] public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour =>
            PropertyErrorHandlingBehaviourConfig;


        /// <summary>
        /// Overrides the base member only to attach its key, order and hidden editor settings.
        /// </summary>
        [DataMember(Order = 10010, Name = "UpdateMetadataInFiles"), JsonConfEditor(IsRequired = false,
         Label = "Update metadata in file", HelpText = "Update metadata in file.", Hidden = true,
         DefaultValue = false)]
        public override bool UpdateMetadataInFiles { get; set; }

        /// <summary>
        /// Unlike the other two *Config behaviour properties, this one is initialized to Stop in
        /// code as well as in the editor default.
        /// </summary>
        [DataMember(Order = 10011, Name = "ErrorHandlingBehaviour"),
         JsonConfEditor(IsRequired = false, DefaultValue = ErrorHandlingBehaviour.Stop,
             Label = "Rule error handling behaviour", HelpText =
                 "Defines how errors in event handlers are handled: \n- Continue: log errors and continue execution. \n- Suspend transaction: rollback transaction and show error message.",
             Hidden = true,
             ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public ErrorHandlingBehaviour ErrorHandlingBehaviourConfig { get; set; } =
            ErrorHandlingBehaviour.Stop;

        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour => ErrorHandlingBehaviourConfig;

        /// <summary>
        /// Only this property is serialized; the ExecutionMode override below just returns it.
        /// </summary>
        [DataMember(Order = 10012, Name = "ExecutionMode"), JsonConfEditor(Label = "Execution mode", IsRequired = false,
         DefaultValue = ExecutionMode.EventHandler,
         HelpText =
             "Defines when rule is executed: \n- EventHandler: during object check in. \n- BackgroundTransaction: in background transaction, after object has been checked in.")]
        public ExecutionMode ExecutionModeConfig { get; set; }

        [IgnoreDataMember] public override ExecutionMode ExecutionMode => ExecutionModeConfig;

        /// <summary>
        /// Each constructed rule receives a new GUID string. EmitDefaultValue false leaves the key
        /// out of the output when the value is null.
        /// </summary>
        [DataMember(Name = "arrayElementGuid", EmitDefaultValue = false, Order = 10999),
         JsonConfEditor(TypeEditor = "guid", Hidden = true, IsRequired = true, ClearOnCopy = true)]
        public string ArrayElementGuid { get; set; } = System.Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Empty subclass that closes RuleGroup over SqlIntegrationRule, giving Configuration a
    /// concrete DataContract group type.
    /// </summary>
    [DataContract]
    public class SqlIntegrationRuleGroup : RuleGroup<SqlIntegrationRule>
    {
    }
}
