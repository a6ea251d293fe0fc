using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Versioning.Actions;

namespace Fenleno.ExtensionKit.Modules.Versioning.Config
{
    /// <summary>
    ///  Versioning extension config rule
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class VersioningRule : TriggerBasedRule
    {

        /// <summary>
        ///  Specify whether extension method result will update property on trigger source object or vault search result object.
        /// </summary>
        [DataMember(Order = 19, Name = "ExecuteOn")]
        [JsonConfEditor(Label = "Execute on", IsRequired = false, DefaultValue = ExecuteOn.TriggerObject, HelpText = "Specify whether extension method result will update property on trigger source object or vault search result object.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public ExecuteOn ExecuteOn { get; set; }

        /// <summary>
        /// List of actions to be executed.
        /// </summary>
        [DataMember(Order = 20, Name = "Actions")]
        [JsonConfEditor(IsRequired = false, Label = "Actions", ChildName = "Versioning action")]
        public IEnumerable<VersioningActionConfig> Actions { get; set; }

        /// <summary>
        /// Indicates whether metadata in files should be updated.
        /// </summary>
        [DataMember(Order = 21, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(IsRequired = false, Label = "Update metadata in file", HelpText = "Update metadata in file.", Hidden = true, DefaultValue = false)]
        public override bool UpdateMetadataInFiles { get; set; } = false;

        /// <summary>
        /// Not used.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode { get; } = default(ExecutionMode);

        /// <summary>
        /// Not used.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour { get; } = ErrorHandlingBehaviour.Stop;

        /// <summary>
        /// Not used.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour { get; } = ErrorHandlingBehaviour.Continue;
    }

    /// <summary>
    ///  A class for rule group.
    /// </summary>
    [DataContract]
    public class VersioningRuleGroup : RuleGroup<VersioningRule>
    {
    }
}
