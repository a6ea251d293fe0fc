/*
 * Defines the configuration model for the notifications module. It has a generic module config
 * whose rule groups hold rules of type R, and an abstract base class for notification rules. Both
 * are data contracts handled by the VAF configuration serializer. Their JsonConfEditor attributes
 * control how the configuration editor shows each field, and ShowWhen and HideWhen expressions tie
 * a field's visibility to sibling values such as ConfigurationMode and NotificationType. Concrete
 * rules supply their payload type through the abstract Notification property, while the base class
 * fixes execution to background mode.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Config.Common;
using MFiles.VAF.Configuration.JsonEditor;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.Notifications
{
    /// <summary>
    /// Adds no state of its own; it only redeclares RuleGroups so that the serialized name, order
    /// and editor labels apply here, while storage stays in TriggerBasedModuleConfig.
    /// </summary>
    [DataContract]
    public class Configuration<R, A> : TriggerBasedModuleConfig<R, A> 
                                        where R : TriggerBasedRule
                                        where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Both accessors forward to the base property, so reads and writes through this type and
        /// through the base type see the same value.
        /// </summary>
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override IEnumerable<RuleGroup<R>> RuleGroups
        {
            get
            {
                return base.RuleGroups;
            }
            set
            {
                base.RuleGroups = value;
            }
        }
    }

    /// <summary>
    /// T is the payload type each concrete rule chooses; this base holds the trigger, source,
    /// digest and email options that every notification rule shares.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public abstract class NotificationRule<T> : TriggerBasedRule
    {


        /// <summary>
        /// Hidden in the editor unless the sibling ConfigurationMode is 'Advanced'. The editor
        /// offers EventTriggered as the default, but a rule built in code holds
        /// default(NotificationType) until it is set.
        /// </summary>
        private NotificationType notificationType;
        /// <summary>
        /// Type of notification.
        /// </summary>
        [DataMember(Order = 9, Name = "NotificationType", IsRequired =false)]
        [JsonConfEditor(DefaultValue = NotificationType.EventTriggered, ClearOnCopy = false, Label ="Notification Type", HelpText = "Type of notification: send on event or send periodical digest.", Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public NotificationType NotificationType
        {
            get
            {
                return notificationType;
            }
            set
            {
                notificationType = value;
            }
        }

        /// <summary>
        /// Starts as an empty list rather than null on construction; the editor shows it only when
        /// the sibling NotificationType is 'Digest'.
        /// </summary>
        private List<ScheduledTrigger.Schedule> digestSettings = new List<ScheduledTrigger.Schedule>();
        /// <summary>
        /// Digest settings.
        /// </summary>
        [DataMember(Order = 10, Name = "DigestSettings")]
        [JsonConfEditor(Hidden = true, Label = "Digest Settings", ShowWhen = ".parent._children{.key == 'NotificationType' && .value == 'Digest' }", HelpText = "Frequency of digest notifications.")]
        public List<ScheduledTrigger.Schedule> DigestSettings
        {
            get
            {
                return digestSettings;
            }
            set
            {
                digestSettings = value;
            }
        }

        /// <summary>
        /// The field default ObjectChanged matches the editor default, and the editor hides this
        /// field whenever NotificationType is 'Digest'.
        /// </summary>
        private Trigger trigger = Trigger.ObjectChanged;
        /// <summary>
        /// Execution trigger.
        /// </summary>
        [DataMember (Order = 10, Name = "Trigger")]
        [JsonConfEditor(IsRequired = false, DefaultValue = Trigger.ObjectChanged, Label = "Trigger", Hidden = false, HideWhen = ".parent._children{.key == 'NotificationType' && .value == 'Digest' }", HelpText = "Type of event that triggers the execution of this rule.")]
        public override Trigger Trigger
        {
            get
            {
                return trigger;
            }
            set
            {
                trigger = value;
            }
        }

        /// <summary>
        /// Overrides with its own backing field instead of the base accessors. Per the help text,
        /// event triggers use it to match the changed object, and scheduled or run-once triggers
        /// use it to find target objects.
        /// </summary>
        private Common.TriggerSourceObj triggerObj;
        /// <summary>
        /// Source object.
        /// </summary>
        [DataMember (Order = 13, Name = "Source")]
        [JsonConfEditor (IsRequired = false, Label = "Trigger source", HelpText = "For event based triggers, these filters define source object whose change will trigger rule execution. \nFor Scheduled and RunOnce triggers, these filters will be used to find objects rule will be executed on.")]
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
        /// Ways of sending email.
        /// </summary>
        private Fenleno.ExtensionKit.VAF.Config.Email.EmailSendType emailSendType;
        /// <summary>
        /// Shown only in Advanced mode; it chooses between one email listing all recipients and a
        /// separate email for each recipient.
        /// </summary>
        [DataMember (Order = 15, Name = "EmailSendType", IsRequired = false)]
        [JsonConfEditor(DefaultValue = Fenleno.ExtensionKit.VAF.Config.Email.EmailSendType.SingleEmail, ClearOnCopy = false, Label = "Email send type", HelpText = "How to send email:\n1. Send single email with all recipients in To field.\n2. Send separate email to every recipient in To field.", Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public Fenleno.ExtensionKit.VAF.Config.Email.EmailSendType EmailSendType
        {
            get
            {
                return emailSendType;
            }
            set
            {
                emailSendType = value;
            }
        }

        /// <summary>
        /// Notify everyone who edited object.
        /// </summary>
        private bool notifyEveryone;
        /// <summary>
        /// Also shown only in Advanced mode; it defaults to false both as a field and in the
        /// editor.
        /// </summary>
        [DataMember (Order = 16, Name = "NotifyEveryone", IsRequired = false)]
        [JsonConfEditor(DefaultValue = false, ClearOnCopy = false, Label = "Notify everyone who edited object", HelpText = "If true, it will send e-mail to everyone who edited the object.", Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public bool NotifyEveryone
        {
            get
            {
                return notifyEveryone;
            }
            set
            {
                notifyEveryone = value;
            }
        }

        /// <summary>
        /// Has a hidden editor entry that defaults to false, so the value is stored but not offered
        /// for editing.
        /// </summary>
        private bool updateMetadataInFiles;
        [DataMember(Order = 17, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(IsRequired = false, Label = "Update metadata in file", HelpText = "Update metadata in file.", Hidden = true, DefaultValue = false)]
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
        /// Has no setter and is never serialized, so every notification rule reports Background
        /// execution whatever the stored configuration says.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode
        {
            get
            {
                return ExecutionMode.Background;
            }
        }


        /// <summary>
        /// Concrete subclasses provide the storage and the serialization attributes for their
        /// payload of type T.
        /// </summary>
        public abstract T Notification
        {
            get;
            set;
        }
    }
}
