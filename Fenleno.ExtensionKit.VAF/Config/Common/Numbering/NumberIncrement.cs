using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Numbering
{
    /// <summary>
    /// Describes one trigger for incrementing the property. Workflow and State apply only to
    /// ObjectEnteredState, and Value applies only when When is not Never.
    /// </summary>
    [DataContract]
    [JsonConfEditor
    (
         NameMember = "When"
    )]
    public class NumberIncrement
    {
        /// <summary>
        /// Stored by name in the configuration, so renaming a member breaks existing saved values
        /// and the ShowWhen expressions that compare against these names.
        /// </summary>
        public enum OnEvent
        {
            Never,
            ObjectChanged,
            ObjectChangedState,
            ObjectEnteredState,
            OnComment
        }

        /// <summary>
        /// Type of event that causes property value to be incremented.
        /// </summary>
        private OnEvent _when = OnEvent.Never;

        /// <summary>
        /// Type of event that causes property value to be incremented.
        /// </summary>
        [DataMember(Order = 1, Name = "When")]
        [JsonConfEditor
        (
            Label = "When",
            HelpText = "Type of event that causes property value to be incremented.",
            DefaultValue = OnEvent.Never,
            IsRequired = false
        )]
        public virtual OnEvent When
        {
            get => this._when;
            set => this._when = value;
        }

        /// <summary>
        /// Workflow when state change.
        /// </summary>
        private MFiles.VAF.Configuration.MFIdentifier _workflow = null;

        /// <summary>
        /// Workflow when state change.
        /// </summary>
        [DataMember(Order = 2)]
        [MFWorkflow(AllowEmpty = true)]
        [JsonConfEditor
        (
            Label = "Workflow",
            ShowWhen = @".parent{._children{.key == 'When' && .value == 'ObjectEnteredState' }}",
            Hidden = true
        )]
        public MFiles.VAF.Configuration.MFIdentifier Workflow
        {
            get => this._workflow;
            set => this._workflow = value;
        }

        /// <summary>
        /// State which will cause numbering if entered on object.
        /// </summary>
        private MFiles.VAF.Configuration.MFIdentifier _state = null;

        /// <summary>
        /// State which will cause numbering if entered on object.
        /// </summary>
        [DataMember(Order = 3)]
        [MFState(AllowEmpty = true)]
        [MFSubstructureReference(
            Label = "State",
            FilterReferencePath = @".parent._children{.key == 'Workflow' }",
            ShowWhen = @".parent{._children{.key == 'When' && .value == 'ObjectEnteredState' }}",
            Hidden = true
        )]
        public MFiles.VAF.Configuration.MFIdentifier State
        {
            get => this._state;
            set => this._state = value;
        }


        /// <summary>
        /// Gets or sets value increment that will be used when when an event occurs.
        /// </summary>
        private int _value = 1;

        /// <summary>
        /// Gets or sets value increment that will be used when when an event occurs.
        /// By default set to 1.
        /// </summary>
        [DataMember(Order = 4, Name = "Value")]
        [JsonConfEditor
        (
            Label = "Increment value",
            IsRequired = false,
            DefaultValue = 1,
            ShowWhen = @".parent{._children{.key == 'When' && .value != 'Never' }}",
            Hidden = true
        )]
        public int Value
        {
            // Shown only when When is not Never, and defaults to 1.
            get => _value;
            set => _value = value;
        }
    }
}
