/*
 * Describes one email notification rule as it is stored and edited: the email to send, optional
 * delivery notification settings, the property setters to apply, and whether a failure in one
 * setter stops the others. The editor attributes show some of these settings only when a sibling
 * value turns them on.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Email.Config;
using Fenleno.ExtensionKit.Modules.Notifications.Config;

namespace Fenleno.ExtensionKit.Modules.EmailNotifications.Config
{
	[DataContract]
	[JsonConfEditor(NameMember = "Name")]
	public class EmailNotificationRule : NotificationRule<EmailNotification>
    {
        [DataMember(Name = "E-mail", Order = 100)]
        [JsonConfEditor(IsRequired = true, HelpText = "E-mail to send.")]
        public override EmailNotification Notification { get; set; }

        [DataMember(Name = "RequestDeliveryNotification", Order = 101)]
        [JsonConfEditor(Label = "Delivery notifications", DefaultValue = false, HelpText = "Request delivery notifications for sent e-mails.", IsRequired = false)]
        public bool RequestDeliveryNotification { get; set; } = false;

        /// <summary>
        /// Hidden by default and shown in the editor only when the sibling
        /// RequestDeliveryNotification value is true. It starts as null and stays null unless
        /// delivery notifications are configured.
        /// </summary>
        [DataMember(Name = "DeliveryNotificationSettings", Order = 102)]
        [JsonConfEditor(Label = "Delivery notifications settings", 
            HelpText = "E-mail delivery notification settings.", 
            IsRequired = false, Hidden = true, 
            ShowWhen = ".parent._children{.key == 'RequestDeliveryNotification' && .value == true }")]
        public DeliveryNotificationSettings DeliveryNotificationSettings { get; set; } = null;

        /// <summary>
        /// Starts as an empty list, so a newly built rule has no setters. The Mappings setter
        /// stores any value it is given, including null.
        /// </summary>
        private IEnumerable<PropertySetterWithUpdateBehavior> _mappings = new List<PropertySetterWithUpdateBehavior>();

        [DataMember(Name = "Properties", Order = 103)]
        [JsonConfEditor(Hidden = false, IsRequired = false, ChildName = "Property setter", HelpText = "Properties to copy.")]
        public IEnumerable<PropertySetterWithUpdateBehavior> Mappings { get => _mappings; set => _mappings = value; }
        
        /// <summary>
        /// Shown only when the parent object's ConfigurationMode value is 'Advanced'. Its JSON key
        /// is the base property's name, even though its C# name differs.
        /// </summary>
        [DataMember(Name = "PropertyErrorHandlingBehaviour", Order = 104)]
        [JsonConfEditor(IsRequired = false, Label = "Property error handling behaviour",
            HelpText = "Defines how errors in setting properties are handled: \n- Stop: if there is error in updating one property no properties will be updated. \n- Continue: if there is error in updating one property others will be updated.",
            DefaultValue = ErrorHandlingBehaviour.Continue,
            ShowWhen = ".parent{._children{.key == 'ConfigurationMode' && .value == 'Advanced' }}")]
        public ErrorHandlingBehaviour PropertyErrorHandlingBehaviourConfig { get; set; }

        /// <summary>
        /// Left out of serialization so the value is stored only once, under
        /// PropertyErrorHandlingBehaviourConfig's key, which this override returns.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour => PropertyErrorHandlingBehaviourConfig;
    }
}
