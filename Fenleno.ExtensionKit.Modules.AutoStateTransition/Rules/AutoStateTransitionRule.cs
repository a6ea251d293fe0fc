/*
 * Describes one auto state transition rule as a data contract kept in the vault application's JSON
 * configuration. Editor attributes set labels, defaults, and which fields appear in simple or
 * advanced mode. Matches is the runtime gate. It rejects a disabled rule, a null object, a null
 * workflow list, or an object not entering a state, then applies the optional object filters with
 * OR semantics. WorkflowFilter and the condition type are nullable, so an unset value in stored
 * configuration stays distinct from an enum default.
 */
using MFiles.VAF.Configuration;
using System;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.AutoStateTransitionConditions;
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules
{
    [DataContract]
    [MFWorkflow(RefMember = "Workflow")]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class AutoStateTransitionRule
    {
        [DataMember(Name = "Name", Order = 0)]
        [TextEditor(IsRequired = true, HelpText = "Unique rule name.")]
        public virtual string Name { get; set; }

        [DataMember(Name = "Description", Order = 1)]
        [MultilineTextEditor(IsRequired = false, HelpText = "Rule description.")]
        public string Description { get; set; }

        /// <summary>
        /// The initializer and the editor default are both true, so a rule starts enabled whether
        /// it is built in code or in the editor.
        /// </summary>
        [DataMember(Name = "Enabled", Order = 2)]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether the rule is in use.")]
        public bool Enabled { get; set; } = true;

        [DataMember(Name = "ConfigurationMode", Order = 3)]
        [JsonConfEditor(Label = "Configuration mode", IsRequired = false, DefaultValue = ConfigurationMode.Simple, HelpText = "Display simple or advanced configuration options for rule.")]
        public ConfigurationMode ConfigurationMode { get; set; } = ConfigurationMode.Simple;

        [DataMember(Name = "ExecuteIn", Order = 11)]
        [JsonConfEditor(Label = "Execute in", IsRequired = true, HelpText = "Defines workflows in which auto state transitions will run. " +
                "\n- SelectedWorkflows: Rule is configured only for selected Workflows.")]
        public WorkflowFilter? WorkflowFilter { get; set; }

        [DataMember(Name = "StateCondition", Order = 12)]
        [JsonConfEditor(Label = "State condition", IsRequired = true, HelpText = "Type of condition that must be satisifed in order for auto state transitions to run: " +
                "\n- " + nameof(AutoStateTransitionConditions.AutoStateTransitionConditions.CreatedByAssignedUser) + ": If the current AssignedTo user is the user who created object. " +
                "\n- " + nameof(AutoStateTransitionConditions.AutoStateTransitionConditions.LastStateChangedByAssignedUser) + ": If the current AssignedTo user, confirmed object in the previous state.")]
        public AutoStateTransitionConditions.AutoStateTransitionConditions? AutoStateTransitionCondition { get; set; }

        /// <summary>
        /// Hidden unless the sibling ExecuteIn value is SelectedWorkflows.
        /// </summary>
        [DataMember(Name = "WorkflowConditions", Order = 12)]
        [JsonConfEditor(IsRequired = false, Label = "Workflow conditions", ChildName = "Workflow condition", HelpText = "Workflows and state transitions that will run automatically when configured conditions are satisfied.",
            Hidden = true, ShowWhen = ".parent._children{.key == 'ExecuteIn' && .value == 'SelectedWorkflows' }")]
        public IEnumerable<WfAutoStateTransitions> WorkflowAutoStateTransitions { get; set; } = new List<WfAutoStateTransitions>();

        /// <summary>
        /// Shown only in Advanced mode; a null entry in this list never matches in Matches.
        /// </summary>
        [DataMember(Name = "AdditionalObjectConditions", Order = 14)]
        [JsonConfEditor(Label = "Additional object conditions", ChildName = "Additional object condition", HelpText = "Optional filters that the object must match in order for auto state transitions to be executed. " +
                "Multiple filters are combined with OR operator.",
            Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public IEnumerable<Filter> ObjectConditions { get; set; } = new List<Filter>();

        /// <summary>
        /// The high Order value places this member after all others when serialized; it is shown
        /// only in Advanced mode.
        /// </summary>
        [DataMember(Name = "BusinessCritical", Order = 10000)]
        [JsonConfEditor(DefaultValue = false, Label = "Business critical", HelpText = "If set to true, rule will be logged in SEQ.",
            Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual bool BusinessCritical { get; set; } = false;

        public bool Matches(MFiles.VAF.Common.ObjVerEx obj) {
            // An empty workflow list still passes, because only null is rejected. Matches does not
            // look at the list's contents, WorkflowFilter or the condition type.
            if (!Enabled || obj is null || WorkflowAutoStateTransitions is null || !obj.IsEnteringState)
                return false;

            // Without object conditions every object matches; otherwise any matching condition is enough.
            if (ObjectConditions == null || !ObjectConditions.Any())
                return true;

            // A null filter, or null SearchConditions, counts as no match. For filters [null, F]
            // where F matches, the result is true. For [null] it is false, even though the list
            // was non-empty and skipped the shortcut above.
            return ObjectConditions.Any(c => c?.SearchConditions?.IsMatch(obj, false) == true);
        }
    }
}
