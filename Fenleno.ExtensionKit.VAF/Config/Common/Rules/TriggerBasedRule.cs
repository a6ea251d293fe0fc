/*
 * Defines the stored configuration of a rule that runs on a trigger. The trigger is kept as
 * dropdown text, and the editor's ShowWhen and HideWhen expressions reveal the schedule,
 * monitored-property and advanced fields based on the sibling Trigger and ConfigurationMode
 * values. Typed views such as Trigger, TriggerObj and ScheduleTriggerObj are computed from the
 * stored members. Error handling flows from the configured value through ErrorHandlingBehaviour to
 * PropertyErrorHandlingBehaviour, and derived rules must supply ExecutionMode.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger;
using Fenleno.ExtensionKit.Common.Config.ScheduledRules;

namespace Fenleno.ExtensionKit.Common.Config.Common.Rules
{
    /// <summary>
    /// Abstract because ExecutionMode has no implementation here; each concrete rule type must
    /// supply it.
    /// </summary>
    [DataContract]
    public abstract class TriggerBasedRule : Rule
    {
        /// <summary>
        /// Reuses the base key "Name" and order 0 but marks the field required, so trigger-based
        /// rules cannot be saved unnamed in the editor.
        /// </summary>
        [DataMember(Order = 0, Name = "Name"), TextEditor(IsRequired = true, HelpText = "Unique rule name.")]
        override public string Name { get; set; }
        /// <summary>
        /// Stored under key "Trigger", which is the key the ShowWhen and HideWhen expressions test.
        /// It holds plain text rather than the enum, and its default of ObjectChanged comes from
        /// nameof so it matches the editor default.
        /// </summary>
        [DataMember(Order = 10, Name = "Trigger"), JsonConfEditor(IsRequired = false, DefaultValue = "ObjectChanged", Label = "Trigger type", HelpText = "Type of event that triggers the execution of this rule.")]
        virtual public string TriggerDropdown { get; set; } = nameof(Trigger.ObjectChanged);
        /// <summary>
        /// Read from TriggerDropdown (case-insensitive); an unknown name throws.
        /// </summary>
        virtual public Trigger Trigger
        {
            // TryParse ignores case, so "scheduled" gives Trigger.Scheduled. A null or unknown
            // name fails the parse and throws, so every caller of Trigger, including
            // ScheduleTriggerObj, can throw on bad configuration.
            get => System.Enum.TryParse(TriggerDropdown, true, out Trigger t) ? t : throw new System.InvalidOperationException($"Invalid trigger: {TriggerDropdown}.");
            // Writes the enum name, so a value set in code round-trips to the same text the editor
            // conditions compare against.
            set => TriggerDropdown = value.ToString();
        }
        /// <summary>
        /// Hidden by default and shown only while the Trigger sibling equals 'Scheduled'; it has no
        /// initializer, so it stays null until configured.
        /// </summary>
        [DataMember(Order = 11, Name = "Schedule"), ScheduledRuleConfiguration("Fenleno.ExtensionKit.VAF.VaultApplication.Scheduled", "Scheduled"), JsonConfEditor(IsRequired = false, Hidden = true, ShowWhen = ".parent._children{(.key == 'Trigger' && .value == 'Scheduled' )}", Label = "Schedule", HelpText = "Rule schedule.")]
        public ScheduledTrigger.Schedules Schedule { get; set; }
        /// <summary>
        /// Hidden only when Trigger is something other than ObjectChanged; there is no initializer,
        /// so an unconfigured rule has null, not an empty list.
        /// </summary>
        [MFPropertyDef(AllowEmpty = true)]
        [DataMember(Order = 11, Name = "MonitoredProperties"), JsonConfEditor(IsRequired = false, Hidden = false, HideWhen = ".parent._children{(.key == 'Trigger' && .value != 'ObjectChanged' )}", Label = "Monitored properties", HelpText = "Optional filter by properties on source object whose change triggers rule execution.")]
        virtual public List<Conditions.MonitoredPropertyCondition> MonitoredProperties { get; set; }
        /// <summary>
        /// The state an object must have left, for the ObjectLeftState trigger.
        /// </summary>
        virtual public Conditions.WorkflowStateCondition MonitoredWorkflowState { get; set; }
        /// <summary>
        /// Serialized under the key "Source"; code reads it through TriggerObj and
        /// ScheduleTriggerObj rather than directly.
        /// </summary>
        [DataMember(Order = 13, Name = "Source"), JsonConfEditor(IsRequired = false, Label = "Trigger source", HelpText = "For event based triggers, these filters define source object whose change will trigger rule execution. \nFor Scheduled and RunOnce triggers, these filters will be used to find objects rule will be executed on.")]
        virtual public TriggerSourceObj TriggerObjConfig { get; set; }
        /// <summary>
        /// The trigger source as configured (TriggerObjConfig); what the trigger checks read.
        /// </summary>
        virtual public TriggerSourceObj TriggerObj { get => TriggerObjConfig; set => TriggerObjConfig = value; }
        /// <summary>
        /// The objects a Scheduled rule runs on: the trigger source, only when the trigger is Scheduled.
        /// </summary>
        virtual public TriggerSourceObj ScheduleTriggerObj => Trigger == Trigger.Scheduled ? TriggerObj : null;
        /// <summary>
        /// Shown only in Advanced mode and left null when not configured, so readers must treat
        /// null as having no search filter.
        /// </summary>
        [DataMember(Order = 14, Name = "VaultSearchFilters"), JsonConfEditor(IsRequired = false, ChildName = "Search", Label = "Vault search", HelpText = "Optional vault search filters that must be satisfied in order for this rule to be executed. Multiple search filters are combined with OR operator (at least one must be satisfied). Multiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public IEnumerable<VaultSearch> Search { get; set; }
        /// <summary>
        /// Shown only in Advanced mode and only while VaultSearchFilters is not null, so a sort is
        /// offered only alongside a search.
        /// </summary>
        [DataMember(Order = 15, Name = "VaultSearchSort"), JsonConfEditor(IsRequired = false, Label = "Vault search sort", HelpText = "Sort vault search results.", Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'ConfigurationMode' && .value == 'Advanced') } && ._children{ (.key == 'VaultSearchFilters' && .value != 'null') } }")]
        public VaultSearchSort SearchSort { get; set; }
        /// <summary>
        /// Explicitly false, which matches the editor default, and shown only in Advanced mode.
        /// </summary>
        [DataMember(Order = 16, Name = "UpdateMetadataInFiles"), JsonConfEditor(IsRequired = false, Label = "Update metadata in file", HelpText = "When object metadata is changed it will be automatically updated in document associated with it.\nAll changes will be available in preview card with no need for check out.", Hidden = true, DefaultValue = false, ShowWhen = ".parent{ ._children{ (.key == 'ConfigurationMode' && .value == 'Advanced') }}")]
        virtual public bool UpdateMetadataInFiles { get; set; } = false;
        /// <summary>
        /// The 1 to 90 range is enforced only by the editor; this property accepts any int, and 60
        /// applies when the value is absent.
        /// </summary>
        [DataMember(Name = "SearchTimeout", Order = 998), JsonConfIntegerEditor(Label = "Search timeout (sec)", DefaultValue = 60, Min = 1, Max = 90, IsRequired = false, HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds. \nThis timeout is applied to any search that is executed inside operation (eq. any configured Vault Search, or retrieval of indirectly referenced objects).", Hidden = true, ShowWhen = ".parent { ._children{.key == 'ConfigurationMode' && .value == 'Advanced'} }")]
        public int SearchTimeout { get; set; } = 60;
        /// <summary>
        /// Shown only in Advanced mode with a Scheduled or RunOnce trigger; defaults to 0, which
        /// the help text defines as no limit.
        /// </summary>
        [DataMember(Name = "ObjectsRetrievalTimeout", Order = 999), JsonConfIntegerEditor(Label = "Objects retrieval timeout (sec)", DefaultValue = 0, Min = 0, IsRequired = false, HelpText = "Objects retrieval timeout in seconds. Zero means infinite. \nThis timeout is applied to search operation that retrieves objects for on demand rule execution.", Hidden = true, ShowWhen = ".parent { ._children{.key == 'ConfigurationMode' && .value == 'Advanced'} && ._children{.key == 'Trigger' && (.value == 'Scheduled' || .value == 'RunOnce')} }")]
        public int ObjectsRetrievalTimeout { get; set; } = 0;
        /// <summary>
        /// Explicitly false and hidden unless ConfigurationMode is Advanced.
        /// </summary>
        [DataMember(Order = 10100, Name = "BusinessCritical"), JsonConfEditor(DefaultValue = false, Label = "Business critical", HelpText = "If set to true, rule will be logged in SEQ.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        virtual public bool BusinessCritical { get; set; } = false;
        /// <summary>
        /// Has no DataMember attribute, so it is not stored; each derived rule computes it.
        /// </summary>
        public abstract ExecutionMode ExecutionMode { get; }
        /// <summary>
        /// How a failing rule is handled; derived rules store it under their own key.
        /// </summary>
        public virtual ErrorHandlingBehaviour ErrorHandlingBehaviourConfig { get; set; }
        /// <summary>
        /// Read-only pass-through of the configured value; PropertyErrorHandlingBehaviour reads it,
        /// so overriding this also changes the property-level behaviour unless that is overridden
        /// too.
        /// </summary>
        public virtual ErrorHandlingBehaviour ErrorHandlingBehaviour => ErrorHandlingBehaviourConfig;
        /// <summary>
        /// How a failing property inside the rule is handled; by default as the rule.
        /// </summary>
        public virtual ErrorHandlingBehaviour PropertyErrorHandlingBehaviour => ErrorHandlingBehaviour;
        /// <summary>
        /// The user the rule's actions run as; none unless a derived rule configures it.
        /// </summary>
        [IgnoreDataMember]
        public virtual Impersonation ActAsUser { get; set; }
        /// <summary>
        /// The filename wildcards the file triggers match; every file ("*") unless a derived rule configures them.
        /// </summary>
        [IgnoreDataMember]
        public virtual IEnumerable<string> FilenameWildcards => new List<string> { "*" };

    }
}
