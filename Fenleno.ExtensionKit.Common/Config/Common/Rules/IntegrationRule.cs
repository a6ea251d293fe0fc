/*
 * Abstract base for integration rules that changes only the trigger selection inherited from
 * TriggerBasedRule. It stores the chosen trigger as a string, defaults it to ObjectChanged and
 * offers the editor a longer list of event, scheduled, run-once and orchestrated triggers than the
 * file rule does.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.Rules
{
    [DataContract]
    public abstract class IntegrationRule : TriggerBasedRule
    {
        private string _triggerDropdown = "ObjectChanged";

        /// <summary>
        /// The setter does not validate, so any string read from configuration is kept; the Options
        /// values, not the labels, are what gets stored.
        /// </summary>
        [DataMember(Order = 10, Name = "Trigger")]
        [JsonConfEditor(IsRequired = false, DefaultValue = "ObjectChanged", Label = "Trigger type", HelpText = "Type of event that triggers the execution of this rule.", TypeEditor = "options",
           Options = "{selectOptions:[ { label:\"Object created\", value:\"ObjectCreated\" },{ label:\"Object changed\", value:\"ObjectChanged\" },{ label:\"Object metadata changed\", value:\"ObjectMetadataChanged\" },{ label:\"Object changed state\", value:\"ObjectChangedState\" },{ label:\"Object entered state\", value:\"ObjectEnteredState\" },{ label:\"Object left state\", value:\"ObjectLeftState\" },{ label:\"Object deleted\", value:\"ObjectDeleted\" },{ label:\"Object destroyed\", value:\"ObjectDestroyed\" },{ label:\"On comment\", value:\"OnComment\" },{ label:\"Scheduled\", value:\"Scheduled\" },{ label:\"Run once\", value:\"RunOnce\" },{ label:\"Orchestrated\", value:\"Orchestrated\" } ]}")]
        public override string TriggerDropdown { get => _triggerDropdown; set => _triggerDropdown = value; }
    }
}
