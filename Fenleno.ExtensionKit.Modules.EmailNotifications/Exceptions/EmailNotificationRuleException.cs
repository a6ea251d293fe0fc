/*
 * Reports a failure while running an email notification rule, puts the rule's name in the message
 * and keeps the rule for serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fenleno.ExtensionKit.Modules.EmailNotifications.Config;

namespace Fenleno.ExtensionKit.Modules.EmailNotifications.Exceptions
{
	[Serializable]
	public class EmailNotificationRuleException : Exception
	{
		readonly EmailNotificationRule _rule;

		public EmailNotificationRuleException():base() { }

		/// <summary>
		/// A null rule still gives a message, with empty quotes: Error executing rule ''.
		/// </summary>
		public EmailNotificationRuleException(EmailNotificationRule rule) : base("Error executing rule '" + rule?.Name + "'.")
		{
			_rule = rule;
		}

		public EmailNotificationRuleException(EmailNotificationRule rule, Exception innerException) : base("Error executing rule '" + rule?.Name + "'.", innerException)
		{
			_rule = rule;
		}

		/// <summary>
		/// Restores only the base exception state and does not read the rule back, so the rule
		/// field is null on a deserialized instance.
		/// </summary>
		protected EmailNotificationRuleException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Stores only the rule's name under the key Rule, or null when no rule was given.
            info.AddValue("Rule", _rule?.Name);
        }
    }
}
