using System.Collections.Generic;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Common.Config;
using Fenleno.ExtensionKit.VAF.Common.Config.ScheduledTrigger;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Notifications.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public abstract class NotificationRule<T> : ObjectRule
    {
        /// <summary>
        /// The field starts as an empty list, so a newly created rule has no schedule until one is
        /// configured.
        /// </summary>
        private List<Schedule> digestSettings = new List<Schedule>();
        /// <summary>
        /// Type of notification: sent on event or as a periodic digest.
        /// </summary>
        [DataMember(Order = 9, Name = "NotificationType", IsRequired = false)]
        [JsonConfEditor(DefaultValue = NotificationType.EventTriggered, ClearOnCopy = false, Label = "Notification Type", HelpText = "Type of notification: send on event or send periodical digest.", Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public NotificationType NotificationType { get; set; }

        /// <summary>
        /// How often should digest based notifications be sent to users.
        /// </summary>
        [DataMember(Order = 10, Name = "DigestSettings")]
        [JsonConfEditor(Label = "Digest Settings", Hidden = true, ShowWhen = ".parent._children{.key == 'NotificationType' && .value == 'Digest' }", HelpText = "Frequency of digest notifications.")]
        public List<Schedule> DigestSettings
        {
            get { return this.digestSettings; }
            set { this.digestSettings = value; }
        }

        private Trigger trigger = Trigger.ObjectChanged;
        /// <summary>
        /// Determines which events should activate the trigger source
        /// </summary>
        [DataMember(Order = 10, Name = "Trigger")]
        [JsonConfEditor(IsRequired = false, DefaultValue = Trigger.ObjectChanged, Label = "Trigger", Hidden = false, HideWhen = ".parent._children{.key == 'NotificationType' && .value == 'Digest' }", HelpText = "Type of event that triggers the execution of this rule.")]
        public override Trigger Trigger
        {
            get { return this.trigger; }
            set { this.trigger = value; }
        }

        private TriggerSourceObj triggerObj;
        /// <summary>
        /// Source object whose change triggers the execution of this rule.
        /// </summary>
        [DataMember(Order = 13, Name = "Source")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger source", HelpText = "Source object whose change triggers the execution of this rule.")]
        public override TriggerSourceObj TriggerObj
        {
            get
            {
                return this.triggerObj;
            }

            set
            {
                this.triggerObj = value;
            }
        }

        /// <summary>
        /// Determines how the email will be sent:
        /// 1. Send one email with all recipients in To.
        /// 2. Send a separate email to every recipient in To.
        /// </summary>
        [DataMember(Order = 15, Name = "EmailSendType", IsRequired = false)]
        [JsonConfEditor(DefaultValue = EmailSendType.SingleEmail, ClearOnCopy = false, Label = "Email send type", HelpText = "How to send email:\n1. Send single email with all recipients in To field.\n2. Send separate email to every recipient in To field.", Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public EmailSendType EmailSendType { get; set; }


        /// <summary>
        /// Off by default, so only the configured recipients are notified unless this is turned on.
        /// </summary>
        private bool notifyEveryone = false;
        /// <summary>
        /// Notify everyone who edited the object.
        /// </summary>
        [DataMember(Order = 16, Name = "NotifyEveryone", IsRequired = false)]
        [JsonConfEditor(DefaultValue = false, ClearOnCopy = false, Label = "Notify everyone who edited object", HelpText = "If true, it will send e-mail to everyone who edited the object.", Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public bool NotifyEveryone { get => notifyEveryone; set => notifyEveryone = value; }


        public abstract T Notification { get; set; }

    }
}
