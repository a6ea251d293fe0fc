/*
 * Defines the abstract notification rule that vault administrators edit in the JSON configuration
 * editor and that is stored through data contract serialization. NotificationType selects between
 * event-triggered sending and a periodic digest, and the ShowWhen and HideWhen expressions react
 * to it. For Digest rules the editor shows DigestSettings and EmailType and hides Trigger. Several
 * email options appear only when the sibling ConfigurationMode value is Advanced. Execution mode
 * and error handling are fixed in code, not read from configuration.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonEditor;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger;
using Fenleno.ExtensionKit.Common.Config.ScheduledRules;
using Fenleno.ExtensionKit.Common.Email.Config;

namespace Fenleno.ExtensionKit.Modules.Notifications.Config
{
    /// <summary>
    /// Subclasses fix the payload type T, and the editor titles each rule with its Name member.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public abstract class NotificationRule<T> : TriggerBasedRule
    {
        /// <summary>
        /// Because this member is abstract, each subclass declares the storage and any
        /// serialization attributes for its payload.
        /// </summary>
        public abstract T Notification { get; set; }

        /// <summary>
        /// Type of notification: sent on event or as a periodical digest.
        /// </summary>
        [DataMember(Order = 9, Name = "NotificationType", IsRequired =false)]
        [JsonConfEditor(DefaultValue = NotificationType.EventTriggered, ClearOnCopy = false, Label = "Notification Type",
            HelpText = "Type of notification: send on event or send periodical digest.", Hidden = true, 
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public NotificationType NotificationType { get; set; }

        /// <summary>
        /// Frequency of digest notifications.
        /// </summary>
        [DataMember(Order = 10, Name = "DigestSettings")]
        [JsonConfEditor(Hidden = true, Label = "Digest Settings", 
            ShowWhen = ".parent._children{.key == 'NotificationType' && .value == 'Digest' }",
        HelpText = "Frequency of digest notifications.")]
        [ScheduledRuleConfiguration("Fenleno.ExtensionKit.VAF.VaultApplication.EmailNotifications.Digest", "EmailDigest")]
        public Schedules DigestSettings { get; set; }

        /// <summary>
        /// The editor offers exactly the ten listed options and stores the value string, such as
        /// "ObjectEnteredState", not the label; the same "ObjectChanged" default appears in both
        /// the attribute and the initializer.
        /// </summary>
        [DataMember(Order = 10, Name = "Trigger")]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = "ObjectChanged", Label = "Trigger", Hidden = false, HideWhen = ".parent._children{.key == 'NotificationType' && .value == 'Digest' }",
            HelpText = "Type of event that triggers the execution of this rule.",
            TypeEditor = "options", 
            Options ="{selectOptions:[" +
            " { label:\"Object created\", value:\"ObjectCreated\" }," +
            "{ label:\"Object changed\", value:\"ObjectChanged\" }," +
            "{ label:\"Object metadata changed\", value:\"ObjectMetadataChanged\" }," +
            "{ label:\"Object changed state\", value:\"ObjectChangedState\" }," +
            "{ label:\"Object entered state\", value:\"ObjectEnteredState\" },"+
            "{ label:\"Object left state\", value:\"ObjectLeftState\" }," +
            "{ label:\"On comment\", value:\"OnComment\" }," +
            "{ label:\"Scheduled\", value:\"Scheduled\" }," +
            "{ label:\"Run once\", value:\"RunOnce\" }," +
            "{ label:\"Orchestrated\", value:\"Orchestrated\" }" +
            " ]}")]
        public override string TriggerDropdown { get; set; } = "ObjectChanged";
        /// <summary>
        /// Filters for the source objects of this rule.
        /// </summary>
        [DataMember(Order = 13, Name = "Source")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger source", 
            HelpText = "For event based triggers, these filters define source object whose change will trigger rule execution. \nFor Scheduled and RunOnce triggers, these filters will be used to find objects rule will be executed on.",
            HideWhen = ".parent._children{(.key == 'Trigger' && (.value == 'Orchestrated' || .value == 'ObjectLeftState' ) )}")]
        public override TriggerSourceObj TriggerObjConfig { get; set; }
        /// <summary>
        /// <see cref="EmailSendToType"/>
        /// </summary>
        [DataMember(Order=15, Name = "EmailSendType", IsRequired =false)]
        [JsonConfEditor(DefaultValue = EmailSendToType.SingleEmail, ClearOnCopy = false, Label = "Email recipients type",
            HelpText = "How to send email:\n1. Send single email with all recipients in To field.\n2. Send separate email to every recipient in To field.", 
            Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public EmailSendToType EmailSendType { get; set; } = EmailSendToType.SingleEmail;

        /// <summary>
        /// <see cref="EmailType"/>
        /// </summary>
        [DataMember(Order = 16, Name = "EmailType", IsRequired = false)]
        [JsonConfEditor(DefaultValue = EmailType.SeparateEmails, ClearOnCopy = false, Label = "Email type", 
            HelpText = "How to send email:\n1. Send single email with all objects.\n2. Send separate email for every object.",
            Hidden = true, ShowWhen = ".parent._children{.key == 'NotificationType' && .value == 'Digest' }")]
        public EmailType EmailType { get; set; } = EmailType.SeparateEmails;

        /// <summary>
        /// This option shows only when both conditions hold: ConfigurationMode is Advanced and
        /// EmailType is SeparateEmails. If either condition fails, the editor keeps it hidden.
        /// </summary>
        [DataMember(Order = 17, Name = "NotifyEveryone", IsRequired = false)]
        [JsonConfEditor(DefaultValue = false, ClearOnCopy = false, Label = "Notify everyone who edited object", 
            HelpText = "If true, it will send e-mail to everyone who edited the object.", Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ConfigurationMode' && .value == 'Advanced' } && ._children{ .key == 'EmailType' && .value == 'SeparateEmails' }}")]
        public bool NotifyEveryone { get; set; } = false;

        /// <summary>
        /// This override keeps the base setting but always hides it in the editor, so it stays
        /// false unless it is set in the stored configuration.
        /// </summary>
        [DataMember(Order = 18, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(IsRequired = false, DefaultValue = false,
            Label = "Update metadata in file", HelpText = "Update metadata in file.",
            Hidden = true)]
        public override bool UpdateMetadataInFiles { get; set; } = false;

        /// <summary>
        /// This value is not serialized and has no setter, so every notification rule runs in
        /// background mode whatever the configuration says.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode => ExecutionMode.Background;

        /// <summary>
        /// Errors from these rules always go to the application error logger, and configuration
        /// cannot change this.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour => ErrorHandlingBehaviour.ApplicationErrorLogger;
    }
}
