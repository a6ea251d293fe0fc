/*
 * Declares the choices a notification rule makes: whether one email goes to all To recipients or
 * each recipient gets a separate one, and whether the rule fires on an event or as a scheduled
 * digest.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Email;

namespace Fenleno.ExtensionKit.VAF.Notifications.Config
{
    [DataContract]
    [JsonConfEditor(Label = "Email send type")]
    public enum EmailSendType
    {
        [EnumMember]
        [Description("Single email with all recipients in To field.")]
        SingleEmail = 1,
        [EnumMember]
        [Description("Send separate email to every recipient in To field.")]
        EmailEachToRecipient = 2
    }
    
    /// <summary>
    /// These members get the implicit values 0 and 1, while EmailSendType starts at 1.
    /// </summary>
    public enum NotificationType
    {
        [EnumMember]
        [Description("This notification should be sent immediately after event was detected.")]
        EventTriggered,
        [EnumMember]
        [Description("This notification should be sent digest based, after specified amount of time has passed.")]
        Digest

    }
}
