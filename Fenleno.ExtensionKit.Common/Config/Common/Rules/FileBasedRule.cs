/*
 * Abstract base for rules that act on files. As data-contract members bound to the VAF
 * configuration editor, it keeps the trigger choice, trigger filters, optional vault searches,
 * where source files come from, which filenames match, and timeouts and execution settings;
 * subclasses supply the FileActions to run. Editor attributes tie visibility to sibling values,
 * chiefly Trigger, ConfigurationMode and SourceMode, so most tuning members stay hidden unless
 * ConfigurationMode is Advanced. Members marked IgnoreDataMember are not stored but derived on
 * each read: Trigger parses the dropdown string, FilenameWildcards falls back to a match-all
 * pattern and ExecutionMode converts the stored background mode.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.ScheduledRules;

namespace Fenleno.ExtensionKit.Common.Config.Common.Rules
{
    [DataContract]
    public abstract partial class FileBasedRule : TriggerBasedRule
    {
        private string _name;
        /// <summary>
        /// Kept as the raw dropdown string, which the Trigger property turns into the enum;
        /// initialized to match the editor default.
        /// </summary>
        private string _triggerDropdown = "ObjectMetadataChanged";
        private Schedules _schedule;
        private List<MonitoredPropertyCondition> _monitoredProperties;
        private WorkflowStateCondition _monitoredWfState;
        private TriggerSourceObj _triggerObj;
        private IEnumerable<VaultSearch> _search;
        private VaultSearchSort _searchSort;
        private CopyModeExt _sourceMode = CopyModeExt.SourceObject;
        /// <summary>
        /// Created up front so SourceFileObject is not null on an instance built in code, even when
        /// SourceMode never uses it.
        /// </summary>
        private TargetObject _sourceFileObj = new TargetObject();
        private IEnumerable<string> _filenameWildcards;

        /// <summary>
        /// Each subclass returns the file actions it runs; this class keeps no list of its own.
        /// </summary>
        public abstract IEnumerable<FileActionConfig> FileActions { get; }

        [DataMember(Order = 0, Name = "Name")]
        [TextEditor(IsRequired = true, HelpText = "Unique rule name.")]
        public override string Name { get => _name; set => _name = value; }

        /// <summary>
        /// The Options values are the strings saved to configuration and later parsed by Trigger;
        /// the labels are shown only in the editor.
        /// </summary>
        [DataMember(Order = 10, Name = "Trigger")]
        [JsonConfEditor(IsRequired = false, DefaultValue = "ObjectMetadataChanged", Label = "Trigger type", HelpText = "Type of event that triggers the execution of this rule.", TypeEditor = "options",
           Options = "{selectOptions:[ { label:\"Object metadata changed\", value:\"ObjectMetadataChanged\" },{ label:\"Object changed state\", value:\"ObjectChangedState\" },{ label:\"Object entered state\", value:\"ObjectEnteredState\" },{ label:\"Object left state\", value:\"ObjectLeftState\" },{ label:\"On comment\", value:\"OnComment\" },{ label:\"Orchestrated\", value:\"Orchestrated\" }, ]}")]
        public override string TriggerDropdown { get => _triggerDropdown; set => _triggerDropdown = value; }

        /// <summary>
        /// Not serialized; recomputed from TriggerDropdown on every read, so a new dropdown value
        /// is seen at once.
        /// </summary>
        [IgnoreDataMember]
        public Trigger Trigger
        {
            get
            {
                Trigger result;
                // Parsing ignores case, so if Trigger has a member named OnComment, the text
                // oncomment yields it. A null or unknown name makes TryParse return false, and the
                // getter throws InvalidOperationException naming the value, so the error appears
                // when Trigger is read, not when configuration loads. Enum.TryParse also accepts
                // numeric text.
                if (!System.Enum.TryParse(TriggerDropdown, true, out result)) { throw new System.InvalidOperationException($"Invalid trigger: {TriggerDropdown}."); }
                return result;
            }
        }

        /// <summary>
        /// The editor keeps this hidden unless the sibling Trigger value is Scheduled.
        /// </summary>
        [DataMember(Order = 11, Name = "Schedule")]
        [ScheduledRuleConfiguration("Fenleno.ExtensionKit.VAF.VaultApplication.Scheduled", "Scheduled")]
        [JsonConfEditor(IsRequired = false, Hidden = true, ShowWhen = ".parent._children{(.key == 'Trigger' && .value == 'Scheduled' )}",
        Label = "Schedule", HelpText = "Rule schedule.")]
        public Schedules Schedule { get => _schedule; set => _schedule = value; }


        /// <summary>
        /// The editor hides this for every trigger except ObjectMetadataChanged, so the filter is
        /// offered only for metadata changes.
        /// </summary>
        [DataMember(Order = 11, Name = "MonitoredProperties")]
        [JsonConfEditor(IsRequired = false, HideWhen = ".parent._children{ .key == 'Trigger' && .value != 'ObjectMetadataChanged' }", Label = "Monitored properties", ChildName = "Monitored property condition",
           HelpText = "Optional filter by properties on source object whose change triggers rule execution.")]
        public override List<MonitoredPropertyCondition> MonitoredProperties { get => _monitoredProperties; set => _monitoredProperties = value; }

        /// <summary>
        /// Shown only for ObjectLeftState, one of the triggers for which the Source filter below is
        /// hidden.
        /// </summary>
        [DataMember(Order = 11, Name = "MonitoredWfState")]
        [JsonConfEditor(IsRequired = false, Hidden = false, ShowWhen = ".parent._children{ .key == 'Trigger' && .value == 'ObjectLeftState' }", Label = "Trigger source", ChildName = "Monitored workflow state condition",
          HelpText = "Filter by workflow state on source object whose change triggers rule execution.")]
        public override WorkflowStateCondition MonitoredWorkflowState { get => _monitoredWfState; set => _monitoredWfState = value; }

        /// <summary>
        /// Hidden for the Orchestrated, ObjectLeftState and ObjectDestroyed triggers and visible
        /// for every other dropdown value.
        /// </summary>
        [DataMember(Order = 13, Name = "Source")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger source", 
            HelpText = "For event based triggers, these filters define source object whose change will trigger rule execution. " +
            "\nFor Scheduled and RunOnce triggers, these filters will be used to find objects rule will be executed on.",
            HideWhen = ".parent._children{(.key == 'Trigger' && (.value == 'Orchestrated' || .value == 'ObjectLeftState' || .value == 'ObjectDestroyed') )}")]
        public override TriggerSourceObj TriggerObjConfig { get => _triggerObj; set => _triggerObj = value; }

        /// <summary>
        /// No initializer, so this stays null when no search is configured; the editor offers it
        /// only in Advanced mode.
        /// </summary>
        [DataMember(Order = 14, Name = "VaultSearchFilters")]
        [JsonConfEditor(IsRequired = false, ChildName = "Search", Label = "Vault search",
            HelpText = "Optional vault search filters that can be used to find another object in vault to use as source in this rule instead of trigger source object. When rule is not orchestrated, these conditions must be satisfied in order for rule to be executed. Multiple search filters are combined with OR operator (at least one must be satisfied). Multiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).",
            Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public IEnumerable<VaultSearch> Search { get => _search; set => _search = value; }

        /// <summary>
        /// Shown only when ConfigurationMode is Advanced and VaultSearchFilters is not null, as
        /// there is nothing to sort otherwise.
        /// </summary>
        [DataMember(Order = 15, Name = "VaultSearchSort")]
        [JsonConfEditor(IsRequired = false, Label = "Vault search sort", HelpText = "Sort vault search results.", Hidden = true,
          ShowWhen = ".parent{ ._children{ (.key == 'ConfigurationMode' && .value == 'Advanced') } && ._children{ (.key == 'VaultSearchFilters' && .value != 'null') } }")]
        public VaultSearchSort SearchSort { get => _searchSort; set => _searchSort = value; }

        /// <summary>
        /// Choosing SpecifyTargetObject in the editor reveals SourceFileObject; SourceObject is
        /// both the field and editor default.
        /// </summary>
        [DataMember(Order = 90, Name = "SourceMode")]
        [JsonConfEditor(IsRequired = false, DefaultValue = CopyModeExt.SourceObject, Label = "Source mode", HelpText = "Determines whether content will be copied from specified target object, or on source object.", Hidden = false)]
        public virtual CopyModeExt SourceMode { get => _sourceMode; set => _sourceMode = value; }

        [DataMember(Order = 91, Name = "SourceFileObject")]
        [JsonConfEditor(Hidden = true, Label = "Source file object", ShowWhen = ".parent._children{.key == 'SourceMode' && .value == 'SpecifyTargetObject' }", HelpText = "Target object content will be copied to.")]
        public TargetObject SourceFileObject { get => _sourceFileObj; set => _sourceFileObj = value; }

        /// <summary>
        /// Raw configured list, which may be null or empty; code that needs patterns reads
        /// FilenameWildcards, which adds the default.
        /// </summary>
        [DataMember(Order = 100, Name = "FilenameWildcards", IsRequired = true)]
        [JsonConfEditor(Label = "Source filename wildcards", ClearOnCopy = false, IsRequired = false, ChildTypeEditor = "placeholderText", ChildName = "Filename wildcard",
           HelpText = "Filename wildcards used to select files from object on which action will be executed.")]
        public IEnumerable<string> FilenameWildcardsConfig { get => _filenameWildcards; set => _filenameWildcards = value; }

        [IgnoreDataMember]
        public override IEnumerable<string> FilenameWildcards
        {
            get
            {
                // Only null is replaced: with nothing configured the result is a new list holding
                // "*", a configured ["*.pdf"] comes back unchanged, and an empty configured list
                // is returned empty.
                if (FilenameWildcardsConfig == null)
                {
                    return new List<string>() { "*" };
                }

                return FilenameWildcardsConfig;
            }
        }

        /// <summary>
        /// 60 seconds by default, inside the 1 to 90 range the editor enforces; the setter itself
        /// accepts any int.
        /// </summary>
        private int _timeout = 60;

        [DataMember(Order = 998, Name = "SearchTimeout")]
        [JsonConfIntegerEditor(Label = "Search timeout (sec)", DefaultValue = 60, Min = 1, Max = 90, IsRequired = false,
           HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds. " +
            "\nThis timeout is applied to any search that is executed inside operation (eq. any configured Vault Search, or retrieval of indirectly referenced objects).",
            Hidden = true, ShowWhen = ".parent { ._children{.key == 'ConfigurationMode' && .value == 'Advanced'} }")]
        public int SearchTimeout { get => _timeout; set => _timeout = value; }

        private BackgroundExecutionMode _backgroundExecMode = BackgroundExecutionMode.Background;

        [DataMember(Order = 9999, Name = "ExecutionMode")]
        [JsonConfEditor(IsRequired = false, DefaultValue = ExecutionMode.Background, Label = "Execution mode",
            HelpText = "Defines when rule is executed: " +
            "\n- Background: in background, with no transaction. " +
            "\n- BackgroundTransaction: in background transaction.", 
            Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual BackgroundExecutionMode ExecutionModeConfig { get => _backgroundExecMode; set => _backgroundExecMode = value; }

        /// <summary>
        /// Converted from ExecutionModeConfig on each read through
        /// ExecutionModeExtensions.ToExecutionMode, so the inherited ExecutionMode always follows
        /// the stored value.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode => ExecutionModeExtensions.ToExecutionMode(ExecutionModeConfig); 

        /// <summary>
        /// No initializer: an instance built in code starts at the enum's default value, while the
        /// editor proposes Stop.
        /// </summary>
        private ErrorHandlingBehaviour _errorHandlingBehaviour;
        [DataMember(Order = 200, Name = "ErrorHandlingBehaviour")]
        [JsonConfEditor(Label = "Error handling behavior", IsRequired = false, HelpText = "Defines how errors in event handlers are handled: " +
            "\n- Continue: log errors and continue execution. " +
            "\n- Suspend transaction: rollback transaction and show error message.", Hidden = true, DefaultValue = ErrorHandlingBehaviour.Stop,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviourConfig { get => _errorHandlingBehaviour; set => _errorHandlingBehaviour = value; }

        /// <summary>
        /// Zero, the default, means no time limit; the editor's Min of 0 rejects negatives, and it
        /// is shown only in Advanced mode for Scheduled or RunOnce triggers.
        /// </summary>
        private int _objectsRetrievalTimeout = 0;
        [DataMember(Order = 999, Name = "ObjectsRetrievalTimeout")]
        [JsonConfIntegerEditor(Label = "Objects retrieval timeout (sec)", DefaultValue = 0, Min = 0, IsRequired = false,
            HelpText = "Objects retrieval timeout in seconds. Zero means infinite. " +
            "\nThis timeout is applied to search operation that retrieves objects for on demand rule execution.", Hidden = true,
            ShowWhen = ".parent { ._children{.key == 'ConfigurationMode' && .value == 'Advanced'} && ._children{.key == 'Trigger' && (.value == 'Scheduled' || .value == 'RunOnce')} }")]
        public int ObjectsRetrievalTimeout { get => _objectsRetrievalTimeout; set => _objectsRetrievalTimeout = value; }

        private bool _businessCritical = false;

        [DataMember(Order = 10100, Name = "BusinessCritical")]
        [JsonConfEditor(DefaultValue = false, Label = "Business critical", HelpText = "If set to true, rule will be logged in SEQ.", Hidden = true,
           ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public override bool BusinessCritical { get => _businessCritical; set => _businessCritical = value; }
    }
}
