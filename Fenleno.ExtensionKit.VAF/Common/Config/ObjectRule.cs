/*
 * Declares the serialized settings of a rule that runs on an object event or on a schedule. It
 * adds trigger, source, monitored property and vault search settings to the base rule's name,
 * enabled flag and configuration mode. The editor attributes link these settings: the trigger
 * choice decides whether the schedule or the monitored properties list appears. The advanced
 * configuration mode, inherited from the base rule, reveals the search filters and their sort.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger;
using Fenleno.ExtensionKit.Common.Config.Common.Search;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    public class ObjectRule : Rule
    {
        /// <summary>
        /// The backing field starts as ObjectChanged, so a configuration that omits the trigger
        /// still has that trigger.
        /// </summary>
        private Trigger _trigger = Trigger.ObjectChanged;

        [DataMember(Order = 10, Name = "Trigger")]
        [JsonConfEditor(IsRequired = false, DefaultValue = Trigger.ObjectChanged, Label = "Trigger type", HelpText = "Type of event that triggers the execution of this rule.")]
        public virtual Trigger Trigger { get => _trigger; set => _trigger = value; }

        /// <summary>
        /// Shown only when the sibling Trigger value is Scheduled.
        /// </summary>
        [DataMember(Order = 11, Name = "Schedule")]
        [JsonConfEditor(IsRequired = false, Hidden = true, ShowWhen = ".parent._children{(.key == 'Trigger' && .value == 'Scheduled' )}", Label = "Schedule", HelpText = "Rule schedule.")]
        public List<Schedule> Schedule { get; set; }

        /// <summary>
        /// Hidden for every trigger except ObjectChanged; AllowEmpty lets the list hold no
        /// properties at all.
        /// </summary>
        [MFPropertyDef(AllowEmpty = true)]
        [DataMember(Order = 11, Name = "MonitoredProperties")]
        [JsonConfEditor(IsRequired = false, Hidden = false, HideWhen = ".parent._children{(.key == 'Trigger' && .value != 'ObjectChanged' )}", Label = "Monitored properties", HelpText = "Optional filter by properties on source object whose change triggers the execution of this rule.")]
        public virtual List<MFIdentifier> MonitoredProperties { get; set; }

        [DataMember(Order = 13, Name = "Source")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger source", HelpText = "Source object whose change triggers the execution of this rule.")]
        public virtual TriggerSourceObj TriggerObj { get; set; }

        /// <summary>
        /// The ShowWhen expression reads ConfigurationMode, which is declared on the base Rule,
        /// through the shared parent node.
        /// </summary>
        [DataMember(Order = 14, Name = "VaultSearchFilters")]
        [JsonConfEditor(IsRequired = false, ChildName = "Search", Label = "Vault search", HelpText = "Optional vault search filters that must be satisifed in order for this rule to be executed. Multiple search filters are combined with OR operator (at least one must be satisfied). Multiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public IEnumerable<VaultSearch> Search { get; set; }

        /// <summary>
        /// The ShowWhen expression matches the serialized name VaultSearchFilters, not the property
        /// name Search, so renaming that data member's Name would hide this setting for good.
        /// </summary>
        [DataMember(Order = 15, Name = "VaultSearchSort")]
        [JsonConfEditor(IsRequired = false, Label = "Vault search sort", HelpText = "Sort vault search results.", Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'ConfigurationMode' && .value == 'Advanced') } && ._children{ (.key == 'VaultSearchFilters' && .value != 'null') } }")]
        public VaultSearchSort SearchSort { get; set; }
    }
}
