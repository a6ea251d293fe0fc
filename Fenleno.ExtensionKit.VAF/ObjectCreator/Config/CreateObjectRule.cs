/*
 * Describes one object-creation rule: which event fires it and, for changes, which source
 * properties; the objects to create; and whether a failure is logged or aborts the transaction.
 * Its trigger and monitored-property members override the base rule so they carry this module's
 * own keys, defaults and editor visibility.
 */
using Fenleno.ExtensionKit.VAF.Common.Config;
using System.Runtime.Serialization;
using System.Collections.Generic;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.ObjectCreator.Config
{
  [DataContract]
  [JsonConfEditor(NameMember = "Name")]
  public class CreateObjectRule : ObjectRule
  {
        /// <summary>
        /// The editor proposes ObjectCreated when the key is absent, but the property has no
        /// initializer, so an instance made in code starts at the enum's default (zero) value.
        /// </summary>
        [DataMember(Order = 10, Name = "Trigger")]
        [JsonConfEditor(IsRequired = false,  DefaultValue = Common.Config.Trigger.ObjectCreated, HelpText = "Type of event that triggers the execution of this rule.")]
        public override Trigger Trigger { get; set; }

        /// <summary>
        /// Shown in the editor only when the sibling Trigger value equals ObjectChanged.
        /// </summary>
        [MFPropertyDef(AllowEmpty = true)]
        [DataMember(Order = 11, Name = "MonitoredProperties")]
        [JsonConfEditor(IsRequired = false, Hidden = true, ShowWhen = ".parent._children{(.key == 'Trigger' && .value == 'ObjectChanged' )}", Label = "Monitored properties", HelpText = "Optional filter by properties on source object whose change triggers the execution of this rule.")]
        public override List<MFIdentifier> MonitoredProperties { get; set; }

        private IEnumerable<NewObject> newObjects;
        /// <summary>
        /// The editor marks this list as required, unlike the other members of this rule.
        /// </summary>
        [DataMember(Order = 100, Name = "NewObjects")]
        [JsonConfEditor(IsRequired = true, ChildName = "New object", Label = "New objects", HelpText = "Objects that will be created.")]
        public IEnumerable<NewObject> NewObjects { get => newObjects; set => newObjects = value; }

        private ErrorHandlingBehaviour errorHandlingBehaviour;
        /// <summary>
        /// As with Trigger, Continue is only the editor default; the field has no initializer.
        /// </summary>
        [DataMember(Order = 101, Name = "ErrorHandlingBehaviour")]
        [JsonConfEditor(IsRequired = false, DefaultValue = Fenleno.ExtensionKit.VAF.ObjectCreator.Config.ErrorHandlingBehaviour.Continue, Label = "Error handling behaviour", HelpText = "Continue: log errors and continue execution\nSuspend transaction: rollback all and show error message")]
        public ErrorHandlingBehaviour ErrorHandlingBehaviour { get => errorHandlingBehaviour; set => errorHandlingBehaviour = value; }
    }
}
