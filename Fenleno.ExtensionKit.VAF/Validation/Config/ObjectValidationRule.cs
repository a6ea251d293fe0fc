/*
 * Describes one object-validation rule: the event that runs it, optional monitored properties, the
 * source object whose change triggers it, and a list of property validation rules. The trigger is
 * chosen through EventTrigger, and the inherited Trigger is derived from that value rather than
 * stored separately.
 */
using System;
using Fenleno.ExtensionKit.VAF.Common.Config;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.VAF.Validation.Config
{
  [DataContract]
  [JsonConfEditor(NameMember = "Name")]
  public class ObjectValidationRule : ObjectRule
  {
        /// <summary>
        /// Starts at ObjectChanged both through the initializer and as the editor default.
        /// </summary>
        private EventTrigger eventTrigger = EventTrigger.ObjectChanged;
        [DataMember(Order = 10, Name = "EventTrigger")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger", DefaultValue = EventTrigger.ObjectChanged, HelpText = "Type of event that triggers the execution of this rule.")]
        public EventTrigger EventTrigger { get { return eventTrigger; } set { eventTrigger = value; } }

        /// <summary>
        /// Get-only: the cast maps by underlying number, so each EventTrigger member becomes the
        /// Trigger member with the same value, and renumbering either enum changes the mapping. It
        /// shares Order 10 with EventTrigger, and name ordering puts EventTrigger first.
        /// </summary>
        [DataMember(Order = 10, Name = "Trigger")]
        [JsonConfEditor(IsRequired = false, Hidden = true, DefaultValue = Trigger.ObjectChanged, HelpText = "Type of event that triggers the execution of this rule.")]
        public override Trigger Trigger { get { return (Trigger)EventTrigger; } }

        /// <summary>
        /// Reads and writes the base storage but under the key EventMonitoredProperties, and is
        /// hidden unless EventTrigger is ObjectChanged.
        /// </summary>
        [MFPropertyDef(AllowEmpty = true)]
        [DataMember(Order = 11, Name = "EventMonitoredProperties")]
        [JsonConfEditor(IsRequired = false, Hidden = false, HideWhen = ".parent._children{(.key == 'EventTrigger' && .value != 'ObjectChanged' )}", Label = "Monitored properties", HelpText = "Optional filter by properties on source object whose change triggers the execution of this rule.")]
        public override List<MFIdentifier> MonitoredProperties { get => base.MonitoredProperties; set => base.MonitoredProperties = value; }

        private TriggerSourceObj triggerObj;
        /// <summary>
        /// Keeps its own backing field instead of base storage and is stored under the key Source.
        /// </summary>
        [DataMember(Order = 13, Name = "Source")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger source", HelpText = "Source object whose change triggers the execution of this rule.")]
        public override TriggerSourceObj TriggerObj { get => triggerObj; set => triggerObj = value; }

        /// <summary>
        /// An instance built in code starts with an empty list, so loops over it see no rules
        /// rather than null.
        /// </summary>
        private List<PropertyValidationRule> propertyValidationRules = new List<PropertyValidationRule>();
        [DataMember(Order = 100, Name = "PropertyValidationRules")]
        [JsonConfEditor(ChildName = "PropertyValidationRule", Label = "Property validation rules", HelpText = "Property validation rules")]
        public List<PropertyValidationRule> PropertyValidationRules { get { return propertyValidationRules; } set { propertyValidationRules = value; } }
    }
}
