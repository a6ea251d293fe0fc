/*
 * Abstract configuration base for rules tied to a single workflow state. It stores the workflow,
 * the state, filter conditions combined with OR, and a flag. Derived classes supply the actions to
 * run. Matches decides whether a loaded object version qualifies: it compares the object's current
 * state ID with the configured state, then applies the filters. The Workflow setting is not read
 * in Matches, so matching depends on the state ID alone.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Rules
{
    /// <summary>
    /// Defines a rule triggered based on the object's workflow state.
    /// </summary>
    [DataContract]
    [MFWorkflow(RefMember = "Workflow")]
    [JsonConfEditor(NameMember = "Name")]
    public abstract class StateBasedRule : Rule
    {
        /// <summary>
        /// The workflow which contains the <see cref="WorkflowState"/>.
        /// </summary>
        [MFWorkflow(Required = true)]
        [DataMember(Order = 10, Name = "Workflow")]
        [JsonConfEditor(Label = "Workflow", HelpText = "Workflow filter.")]
        public MFIdentifier Workflow { get; set; }

        /// <summary>
        /// The workflow state.
        /// </summary>
        [MFState(Required = true)]
        [DataMember(Order = 11, Name = "WorkflowState")]
        [JsonConfEditor(Label = "Workflow state", HelpText = "Workflow state filter.")]
        public MFIdentifier WorkflowState { get; set; }

        /// <summary>
        /// Starts as an empty list, which means no filtering.
        /// </summary>
        private IEnumerable<Filter> _filterConditions = new List<Filter>();

        /// <summary>
        /// The filter conditions, if set.
        /// </summary>
        [DataMember(Order = 12, Name = "FilterConditions")]
        [JsonConfEditor(Label = "Filter conditions", ChildName = "Filter condition",
            HelpText = "Optional filters that the object must match in order for state actions to be executed. Multiple filters are combined with OR operator.",
            Hidden=true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public IEnumerable<Filter> FilterConditions
        {
            get
            {
                return _filterConditions;
            }
            set
            {
                _filterConditions = value;
            }
        }

        /// <summary>
        /// The actions to trigger if the object is in the correct workflow and workflow state.
        /// </summary>
        public abstract IEnumerable<StateActionConfig> StateActions { get; }

        /// <summary>
        /// Off by default, matching the editor's DefaultValue.
        /// </summary>
        private bool _businessCritical = false;

        [DataMember(Order = 10000, Name = "BusinessCritical")]
        [JsonConfEditor(DefaultValue = false, Label = "Business critical", HelpText = "If set to true, rule will be logged in SEQ.",
        Hidden = true,
        ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual bool BusinessCritical
        {
            get
            {
                return _businessCritical;
            }
            set
            {
                _businessCritical = value;
            }
        }

        /// <summary>
        /// Example: with WorkflowState resolved to ID 105 and no filters, an object in state 105
        /// matches and an object in state 106 does not. A disabled rule or a null object never
        /// matches.
        /// </summary>
        public bool Matches(ObjVerEx obj)
        {
            if (!Enabled)
                return false;

            if (obj == null)
                return false;

            // A null or unresolved state makes the rule match nothing.
            if (WorkflowState == null || !WorkflowState.IsIDAvailable)
                return false;

            if (obj.State != WorkflowState.ID)
                return false;

            // The same OR logic as the property rules applies: a null or empty list is skipped,
            // otherwise one filter must match. This class has no stop conditions.
            if (FilterConditions != null &&
                FilterConditions.Any() &&
                !FilterConditions.Any(c => c?.SearchConditions?.IsMatch(obj) == true))
            {
                return false;
            }

            return true;
        }
    }
}
