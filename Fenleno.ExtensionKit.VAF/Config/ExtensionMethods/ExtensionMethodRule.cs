/*
 * Configures a trigger-based rule that runs a named extension method and can write its return
 * value to a property on either the trigger object or a search result object.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using ExecutionMode = Fenleno.ExtensionKit.Common.Config.Common.ExecutionMode;

namespace Fenleno.ExtensionKit.VAF.Config.ExtensionMethods
{
    [DataContract, JsonConfEditor(NameMember = "Name")]
    public class ExtensionMethodRule : TriggerBasedRule
    {
        [DataMember(Order = 10001, Name = "ExtensionMethod")]
        [JsonConfEditor(Label = "Extension method", IsRequired = false, HelpText = "Extension method settings.")]
        public ExtensionMethodSettings ExtensionMethodSettings { get; set; }

        /// <summary>
        /// Initialized to a new, empty identifier so the property is non-null on construction; the
        /// editor allows it to stay empty.
        /// </summary>
        [DataMember(Order = 10002, Name = "Property")]
        [JsonConfEditor(Label = "Target property", HelpText = "Optionally save Extension method return value to selected property.")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public MFIdentifier Property { get; set; } = new MFIdentifier();

        [DataMember(Order = 10003, Name = "UpdatePropertyOn")]
        [JsonConfEditor(Label = "Target object", IsRequired = false, DefaultValue = ExecuteOn.TriggerObject, HelpText = "Specify whether extension method result will update property on trigger source object, or on vault search result object.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public ExecuteOn UpdatePropertyOn { get; set; }

        /// <summary>
        /// Overridden only to hide the inherited setting in the editor, with a default of false.
        /// </summary>
        [DataMember(Order = 10004, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(IsRequired = false, Label = "Update metadata in file", HelpText = "Update metadata in file.", Hidden = true, DefaultValue = false)]
        public override bool UpdateMetadataInFiles { get; set; }

        /// <summary>
        /// Not serialized and without a setter, so this rule type always reports EventHandler
        /// execution and configuration cannot change it.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode
        {
            get { return ExecutionMode.EventHandler; }
        }
    }
}
