/*
 * Defines the abstract base for configuration rules tied to one workflow state, serialized as a
 * data contract and edited in the VAF configuration editor. Subclasses supply the execution mode
 * and the state actions. This base stores the workflow, the state, optional filters and a
 * business-critical flag. Matches decides whether an object version qualifies: it must be in the
 * configured state and pass at least one filter, if any filters are set.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.Rules
{
    /// <summary>
    /// A rule that is executed when an object is in a given workflow state
    /// </summary>
    [DataContract]    
    [MFWorkflow(RefMember = nameof(Workflow))]
    [JsonConfEditor(NameMember = nameof(Name))]
    public abstract class StateBasedRule : Rule
    {

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StateBasedRule"/> class.
        /// </summary>
        protected StateBasedRule()
            : base()
        {
        }

        #endregion constructors

        #region Vault.Configuration
        /// <summary>
        /// The workflow this state action runs with.
        /// </summary>
        private MFIdentifier _workflow;


        /// <summary>
        /// The MFiles workflow state
        /// </summary>
        private MFIdentifier _workflowState;

        #endregion

        /// <summary>
        /// Whether this rule is an asynchronous rule or not.
        /// </summary>
        public abstract ExecutionMode ExecutionMode { get; }

        /// <summary>
        /// Actions to run for this rule.
        /// </summary>
        public abstract IEnumerable<StateActionConfig> StateActions { get; }

        /// <summary>
        /// Marked required for the editor, but Matches never compares it; only the WorkflowState ID
        /// decides a match.
        /// </summary>
        [MFWorkflow(Required = true)]
        [DataMember(Order = 10, Name = "Workflow")]
        [JsonConfEditor(Label = "Workflow", HelpText = "Workflow filter.")]
        public MFIdentifier Workflow
        {
            get
            {
                return this._workflow;
            }
            set
            {
                this._workflow = value;
            }
        }

        /// <summary>
        /// Matches compares the object's State against this ID. A null identifier, or one whose ID
        /// is unavailable, makes every object fail.
        /// </summary>
        [MFState(Required = true)]
        [DataMember(Order = 11, Name = "WorkflowState")]
        [JsonConfEditor(Label = "Workflow state", HelpText = "Workflow state filter.")]
        public MFIdentifier WorkflowState
        {
            get
            {
                return this._workflowState;
            }
            set
            {
                this._workflowState = value;
            }
        }

        /// <summary>
        /// Empty by default, which Matches treats like null: the rule then applies on the state
        /// alone.
        /// </summary>
        private IEnumerable<Filter> _filterConditions = new List<Filter>();

        /// <summary>
        /// Hidden in the editor unless the sibling ConfigurationMode value is 'Advanced'.
        /// </summary>
        [DataMember(Order = 12, Name = "FilterConditions")]
        [JsonConfEditor(Label = "Filter conditions", ChildName = "Filter condition", HelpText = "Optional filters that the object must match in order for state actions to be executed. Multiple filters are combined with OR operator.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public IEnumerable<Filter> FilterConditions
        {
            get { return _filterConditions; }
            set { _filterConditions = value; }
        }

        bool _businessCritical = false;

        /// <summary>
        /// Virtual so a subclass can override it; Matches does not read this flag.
        /// </summary>
        [DataMember(Order = 10000, Name = "BusinessCritical")]
        [JsonConfEditor(DefaultValue = false, Label = "Business critical", HelpText = "If set to true, rule will be logged in SEQ.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual bool BusinessCritical
        {
            get { return _businessCritical; }
            set { _businessCritical = value; }
        }

        public bool Matches(ObjVerEx obj)
        {
            // The guard clauses run first, so a disabled rule or a null object fails before any
            // filter is evaluated. Example: WorkflowState ID 5 and obj.State 6 returns false.
            if ( !this.Enabled || obj == null || this.WorkflowState == null || !this.WorkflowState.IsIDAvailable || obj.State != this.WorkflowState.ID )
            {
                return false;
            }

            // Null or empty FilterConditions adds no restriction. Otherwise Any stops at the first
            // passing filter, so filters combine with OR.
            if ( this.FilterConditions == null || !this.FilterConditions.Any() || this.FilterConditions.Any(filter =>
            {
                // Null entries count as non-matching instead of throwing.
                if (filter == null) return false;

                // Null SearchConditions yields null, and null == true is false, so that filter
                // never matches. Example: [null, f] with f matching returns true.
                return filter.SearchConditions?.IsMatch(obj) == true;
            }) )
            {
                return true;
            }

            return false;
        }
    }
}
