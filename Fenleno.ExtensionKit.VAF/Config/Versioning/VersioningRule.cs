/*
 * Defines a trigger-based rule whose work is a list of versioning action entries, run only in
 * event-handler mode.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Versioning.Actions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.Versioning
{
    [DataContract(IsReference = false)]
    [JsonConfEditor(NameMember = "Name")]
    public class VersioningRule : TriggerBasedRule
    {
        #region Properties

        /// <summary>
        /// The editor hides this unless the sibling ConfigurationMode setting is Advanced, and its
        /// editor default is TriggerObject.
        /// </summary>
        [DataMember(Name = "ExecuteOn", Order = 19)]
        [JsonConfEditor(
            Label = "Execute on",
            IsRequired = false,
            DefaultValue = ExecuteOn.TriggerObject,
            HelpText = "Specify whether extension method result will update property on trigger source object or vault search result object.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }"
        )]
        public ExecuteOn ExecuteOn { get; set; }

        /// <summary>
        /// Optional, so the list may be null as well as empty.
        /// </summary>
        [DataMember(Name = "Actions", Order = 20)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Actions",
            ChildName = "Versioning action"
        )]
        public IEnumerable<VersioningActionConfig> Actions { get; set; }

        /// <summary>
        /// Overrides the base setting only to hide it in the editor with a default of false.
        /// </summary>
        [DataMember(Name = "UpdateMetadataInFiles", Order = 21)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Update metadata in file",
            HelpText = "Update metadata in file.",
            Hidden = true,
            DefaultValue = false
        )]
        public override bool UpdateMetadataInFiles { get; set; }

        /// <summary>
        /// Fixed to EventHandler and not serialized, so configuration cannot change how this rule
        /// runs.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode => ExecutionMode.EventHandler;

        #endregion
    }
}
