/*
 * Defines a validation rule that runs in the event handler and checks the triggering object
 * against a list of property validation rules. It narrows the inherited Trigger to the
 * EventTrigger choices. The editor shows EventTrigger, while the hidden Trigger property is
 * computed from it. Monitored properties and the source filter limit which object events start the
 * rule.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Config.Common;
using MFiles.VAF.Configuration.JsonEditor;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.Validation
{
    [DataContract]
    [JsonConfEditor (NameMember = "Name")]
    public class ObjectValidationRule : TriggerBasedRule
    {
        /// <summary>
        /// Only the event subset of triggers is offered here; the value defaults to ObjectChanged
        /// both as a field and in the editor.
        /// </summary>
        private Common.EventTrigger eventTrigger = Common.EventTrigger.ObjectChanged;
        [DataMember (Order = 10, Name = "EventTrigger")]
        [JsonConfEditor (IsRequired = false, Label = "Trigger", DefaultValue = EventTrigger.ObjectChanged, HelpText = "Type of event that triggers the execution of this rule.")]
        public Common.EventTrigger EventTrigger
        {
            get
            {
                return eventTrigger;
            }
            set
            {
                eventTrigger = value;
            }
        }

        /// <summary>
        /// Get-only and computed from EventTrigger. The cast converts by underlying number, so it
        /// returns the Trigger member whose number equals the selected EventTrigger's. This relies
        /// on the two enums giving the same numbers to members with the same name.
        /// </summary>
        [DataMember (Order = 10, Name = "Trigger")]
        [JsonConfEditor (IsRequired = false, Hidden = true, DefaultValue = Trigger.ObjectChanged, HelpText = "Type of event that triggers the execution of this rule.")]
        public override Common.Trigger Trigger
        {
            get
            {
                return (Trigger)EventTrigger;
            }
        }


        /// <summary>
        /// Storage stays in the base property. The override only renames the serialized key to
        /// EventMonitoredProperties, allows an empty selection, and hides the field unless
        /// EventTrigger is ObjectChanged.
        /// </summary>
        [MFPropertyDefAttribute(AllowEmpty = true)]
        [DataMember (Order = 11, Name = "EventMonitoredProperties")]
        [JsonConfEditor (IsRequired = false, Hidden = false, HideWhen = ".parent._children{(.key == 'EventTrigger' && .value != 'ObjectChanged' )}", Label = "Monitored properties", HelpText = "Optional filter by properties on source object whose change triggers rule execution.")]
        public override List<MFIdentifier> MonitoredProperties
        {
            get
            {
                return base.MonitoredProperties;
            }
            set
            {
                base.MonitoredProperties = value;
            }
        }

        /// <summary>
        /// Has its own backing field, and its help text covers only event sources, because this
        /// rule has no scheduled trigger.
        /// </summary>
        private Common.TriggerSourceObj triggerObj;
        [DataMember (Order = 13, Name = "Source")]
        [JsonConfEditor (IsRequired = false, Label = "Trigger source", HelpText = "These filters define source object whose change will trigger rule execution.")]
        public override Common.TriggerSourceObj TriggerObj
        {
            get
            {
                return triggerObj;
            }
            set
            {
                triggerObj = value;
            }
        }

        /// <summary>
        /// Starts as an empty list, so a new rule checks no properties until entries are added.
        /// </summary>
        private List<PropertyValidationRule> propertyValidationRules = new List<PropertyValidationRule>();
        [DataMember (Order = 100, Name = "PropertyValidationRules")]
        [JsonConfEditor (ChildName = "Property validation rule", Label = "Property validation rules", HelpText = "Property validation rules")]
        public List<PropertyValidationRule> PropertyValidationRules
        {
            get
            {
                return propertyValidationRules;
            }
            set
            {
                propertyValidationRules = value;
            }
        }

        private bool updateMetadataInFiles;
        [DataMember (Order = 101, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor (IsRequired = false, Label = "Update metadata in file", HelpText = "Update metadata in file.", Hidden = true, DefaultValue = false)]
        public override bool UpdateMetadataInFiles
        {
            get
            {
                return updateMetadataInFiles;
            }
            set
            {
                updateMetadataInFiles = value;
            }
        }

        /// <summary>
        /// Fixed to EventHandler and never serialized, so validation runs in the event handler,
        /// unlike the Background mode of notification rules.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode
        {
            get
            {
                return ExecutionMode.EventHandler;
            }
        }
    }
}
