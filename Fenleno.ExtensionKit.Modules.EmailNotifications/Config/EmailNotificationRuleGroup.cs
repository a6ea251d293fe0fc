/*
 * Binds the generic rule group type to email notification rules for use in the email
 * configuration's group list.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.EmailNotifications.Config
{
	[DataContract]
	public class EmailNotificationRuleGroup : RuleGroup<EmailNotificationRule>
    {
	}
}
