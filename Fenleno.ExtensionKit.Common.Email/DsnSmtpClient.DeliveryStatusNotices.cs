/*
 * Extends the MailKit SMTP client so each sent message requests delivery status notifications: the
 * envelope id comes from the message's Message-Id, and one notification setting, fixed at
 * construction, applies to every recipient.
 */
using MailKit;
using MailKit.Net.Smtp;
using MimeKit;

namespace Fenleno.ExtensionKit.Common.Email
{
    public class DsnSmtpClient : SmtpClient 
    {
        private readonly DeliveryStatusNotification _notifications;

        /// <param name="notifications">
        /// True - On Success, On Failure. False - No notification
        /// </param>
        public DsnSmtpClient(bool notifications = false)
        {
            // True requests notices on both success and failure; false requests none.
            _notifications = notifications ?
                DeliveryStatusNotification.Success | DeliveryStatusNotification.Failure
                : DeliveryStatusNotification.Never;
        }

        protected override string GetEnvelopeId(MimeMessage message)
        {
            return message?.MessageId;
        }

        protected override DeliveryStatusNotification? GetDeliveryStatusNotifications(MimeMessage message,
            MailboxAddress mailbox)
        {
            return _notifications;
        }
    }
}
