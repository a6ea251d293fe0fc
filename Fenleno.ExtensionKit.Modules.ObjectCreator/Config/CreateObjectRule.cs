/*
 * Describes one object-creation rule: the event that triggers it, the source property changes it
 * listens to, the objects to create, and how errors and timing are handled. Several settings come
 * in pairs. A serialized *Config property is what the editor stores, and an override marked
 * IgnoreDataMember returns it to TriggerBasedRule. The base class can then read the configured
 * value without it being serialized twice.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using MFiles.VAF.Configuration;


namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class CreateObjectRule : TriggerBasedRule
    {
        /// <summary>
        /// Stored under the key Trigger, and the option values listed are the only strings the
        /// editor offers. New rules start at ObjectCreated.
        /// </summary>
        [JsonConfEditor(IsRequired = false, DefaultValue = "ObjectCreated", Label = "Trigger type", HelpText = "Type of event that triggers the execution of this rule.", TypeEditor = "options", Options = "{selectOptions:[ { label:\"Object created\", value:\"ObjectCreated\" },{ label:\"Object changed\", value:\"ObjectChanged\" },{ label:\"Object metadata changed\", value:\"ObjectMetadataChanged\" },{ label:\"Object changed state\", value:\"ObjectChangedState\" },{ label:\"Object entered state\", value:\"ObjectEnteredState\" },{ label:\"Object left state\", value:\"ObjectLeftState\" },{ label:\"On comment\", value:\"OnComment\" },{ label:\"Scheduled\", value:\"Scheduled\" },{ label:\"Run once\", value:\"RunOnce\" },{ label:\"Orchestrated\", value:\"Orchestrated\" } ]}")]
        [DataMember(Order = 10, Name = "Trigger")]
        public override string TriggerDropdown { get; set; } = "ObjectCreated";

        /// <summary>
        /// The HideWhen expression hides this for every Trigger value except ObjectChanged and
        /// ObjectMetadataChanged.
        /// </summary>
        [JsonConfEditor(IsRequired = false, Hidden = true, HideWhen = ".parent._children{ .key == 'Trigger' && (.value != 'ObjectChanged' && .value != 'ObjectMetadataChanged') }", Label = "Monitored properties", ChildName = "Monitored property condition", HelpText = "Optional filter by properties on source object whose change triggers rule execution.")]
        [DataMember(Order = 11, Name = "MonitoredProperties")]
        public override List<MonitoredPropertyCondition> MonitoredProperties { get; set; }

        /// <summary>
        /// Required in the editor. Each entry is one NewObject definition to create when the rule
        /// fires.
        /// </summary>
        [JsonConfEditor(IsRequired = true, ChildName = "New object", Label = "New objects", HelpText = "Objects that will be created.")]
        [DataMember(Order = 100, Name = "NewObjects")]
        public IEnumerable<NewObject> NewObjects { get; set; }


        /// <summary>
        /// Shown only in Advanced configuration mode with rule error handling set to Continue. Stop
        /// makes the property updates all or nothing, while Continue keeps those that succeed.
        /// </summary>
        [JsonConfEditor(Label = "Property error handling behaviour", IsRequired = false, DefaultValue = ErrorHandlingBehaviour.Stop, HelpText = "Defines how errors in setting properties are handled: " +
            "\n- Stop: if there is error in updating one property no properties will be updated. \n- Continue: if there is error in updating one property others will be updated.", ShowWhen = ".parent{._children{.key == 'ConfigurationMode' && .value == 'Advanced' } && ._children{.key == 'ErrorHandlingBehaviour' && .value == 'Continue'}}")]
        [DataMember(Order = 101, Name = "PropertyErrorHandlingBehaviour")]
        public ErrorHandlingBehaviour PropertyErrorHandlingBehaviourConfig { get; set; }

        /// <summary>
        /// Suspend transaction rolls back the transaction and shows the error. The editor shows
        /// this only in Advanced mode.
        /// </summary>
        [JsonConfEditor(IsRequired = false, DefaultValue = ErrorHandlingBehaviour.Continue, Label = "Rule error handling behaviour", HelpText = "Defines how errors in event handlers are handled: " +
            "\n- Continue: log errors and continue execution. \n- Suspend transaction: rollback transaction and show error message.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        [DataMember(Order = 102, Name = "ErrorHandlingBehaviour")]
        public ErrorHandlingBehaviour ErrorHandlingBehaviourConfig { get; set; } = ErrorHandlingBehaviour.Continue;
        /// <summary>
        /// Not serialized, so the value is stored once, under ErrorHandlingBehaviour, via
        /// ErrorHandlingBehaviourConfig.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour { get { return ErrorHandlingBehaviourConfig; } }

        /// <summary>
        /// EventHandler runs the rule during check-in, and BackgroundTransaction runs it
        /// afterwards. The property has no initializer, and EventHandler is only the editor
        /// default.
        /// </summary>
        [JsonConfEditor(IsRequired = false, DefaultValue = ExecutionMode.EventHandler, Label = "Execution mode", HelpText = "Defines when rule is executed: " +
            "\n- EventHandler: during object check in. \n- BackgroundTransaction: in background transaction, after object has been checked in.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        [DataMember(Order = 103, Name = "ExecutionMode")]
        public ExecutionMode ExecutionModeConfig { get; set; }
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode { get { return ExecutionModeConfig; } }
        /// <summary>
        /// Same pattern as ErrorHandlingBehaviour: the base class reads the stored property setting
        /// through this getter.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour { get { return PropertyErrorHandlingBehaviourConfig; } }

    }
}
